/*
 * Works out how many days remain before the logged-on user's domain password expires, using values
 * read through the AD helper. The chain stops with false at the first missing piece: an unreadable
 * expiry flag, the never-expires flag, no maximum age, or no last change time. Otherwise, the
 * maximum age is added to the last change time, and the gap to now is turned into whole days. That
 * number is both returned and kept for DaysRemaining.
 */
using System;
using System.DirectoryServices;
using sydeTix.Logger;

#region Namespace Utilities

namespace sydeTix.LogonPolicy
{
    internal class PasswordExpireImpl : IPasswordExp
    {
        #region Members

        private int m_DaysRamaining;
        private readonly AppLog _log;
        private readonly IADHelper _adHelp;

        #endregion Members

        #region Create/Destroy

        public PasswordExpireImpl(AppLog log,IADHelper adHelper)
        {
            _log = log;
            _adHelp = adHelper;
        }

        #endregion Create/Destroy

        #region interfaces

        public bool GetPasswordRemainingDays(out int daysRemaining)
        {
            bool bRetVal = false;
            daysRemaining = -1;
            try
            {
                _log.Info("Login Details Username: {0}, Domain={1}",
                Environment.UserName, _adHelp.CurrentDomainName);

                long pwdNeverExpire = _adHelp.IsPasswordExpires;
                // -1 means the flag could not be read and 1 means the password never expires. Both
                // return false with daysRemaining still at -1.
                if (pwdNeverExpire == -1)
                {
                    _log.Error("Password expires attribute could not be retrieved");
                    return bRetVal;
                }
                else if (pwdNeverExpire == 1)
                {
                    _log.Info("Password Never expires attribute is set");
                    return bRetVal;
                }

                int nMaxPwdAge = GetMaxPasswordAge();
                if (nMaxPwdAge <= 0)
                {
                    _log.Error("Password Maximum age is not defined");
                    return bRetVal;
                }

                _log.Info("Maximum password age in domain: {0}", nMaxPwdAge);

                DateTime dtAcctPwdChange = new DateTime();

                if ((GetLastPasswordChange(ref dtAcctPwdChange)) == -1)
                {
                    _log.Info("Failed to retrieve last password change value");
                    return bRetVal;
                }

                _log.Info("Last password change: {0}", dtAcctPwdChange);
                daysRemaining = GetRemainingDays(dtAcctPwdChange, nMaxPwdAge);

                bRetVal = true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// Holds the last value computed by GetRemainingDays and is 0 before any successful call.
        /// </summary>
        public int DaysRemaining => m_DaysRamaining;

        #endregion

        #region private methods
        private int GetRemainingDays(DateTime lastChange, int pwdMaxAge)
        {
            DateTime PasswordExpiryDate = lastChange.AddDays(pwdMaxAge);
            _log.Info("Password Expiry date: {0}", PasswordExpiryDate.ToString());

            DateTime current_time = DateTime.Now;
            TimeSpan dt = PasswordExpiryDate - current_time;
            // TimeSpan.Days truncates toward zero: 1 day 18 hours gives 1, and anything between
            // minus one day and plus one day gives 0. That is why the zero case checks
            // TotalSeconds.
            m_DaysRamaining = dt.Days;

            if (m_DaysRamaining < 0)
            {
                _log.Error("Password already expired on {0} for the logged in user", PasswordExpiryDate.ToString());
            }
            else if (m_DaysRamaining == 0)
            {
                // Example: an expiry 20 hours ahead is logged as expiring today. An expiry 20
                // hours past also has Days of 0, but its seconds are negative, so it is logged as
                // expired.
                if (dt.TotalSeconds > 0)
                    _log.Info("Password expires today : {0}",PasswordExpiryDate.ToString());
                else
                    _log.Error("Password already expired on {0} for the logged in user", PasswordExpiryDate.ToString());
            }
            else
            {
                _log.Info("Password expires after {0} days",m_DaysRamaining);
            }

            return m_DaysRamaining;
        }

        private int GetMaxPasswordAge()
        {
            int nMaxPwdAge = 0;

            try
            {
                TimeSpan maxPassWordAge = TimeSpan.MinValue;

                long pwdAgeInTick = _adHelp.DomainPasswordAge;

                if (pwdAgeInTick != -1)
                {
                    maxPassWordAge = TimeSpan.FromTicks(pwdAgeInTick);
                    // The domain maximum age arrives as ticks and may be negative. For example,
                    // -36,288,000,000,000 ticks is -42 days, which is flipped to 42. A -1 from the
                    // helper skips this, and the age stays 0.
                    nMaxPwdAge = maxPassWordAge.Days;

                    if (nMaxPwdAge < 0)
                    {
                        nMaxPwdAge = nMaxPwdAge * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in GetMaxPasswordAge: {0}", ex);
                nMaxPwdAge = 0;
            }

            return nMaxPwdAge;
        }

        private long GetLastPasswordChange(ref DateTime dtAcctPwdChange)
        {
            long lRetCode = -1;

            try
            {
                long lastSetTime = _adHelp.UserLastPasswordChange;

                if (lastSetTime == -1)
                {
                    _log.Error("Failed to retrieve UserLastPasswordChange");
                    return lRetCode;
                }

                // The value is a Windows file time, counted in 100-nanosecond intervals.
                // FromFileTime converts it to local time, which matches the DateTime.Now used in
                // GetRemainingDays.
                dtAcctPwdChange = DateTime.FromFileTime(lastSetTime);
                lRetCode = 0;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return lRetCode;
        }

        #endregion

    }
}
#endregion
