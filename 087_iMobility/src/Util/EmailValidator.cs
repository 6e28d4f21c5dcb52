using System.Text.RegularExpressions;

namespace iMobility.Util
{
    /// <summary>
    /// The shape of an e-mail address: a local part, one @ and a domain with a dot.
    /// </summary>
    public static class EmailValidator
    {
        static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled);

        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email) && _email.IsMatch(email);
        }
    }
}
