/*
 * Maps an untyped authentication failure object to an integer code.
 */
namespace sydeTix.ConnectionsManager
{
  public interface IAuthenticatorPlugin
  {
    int GetSqmAuthenticationFailureCode(object failure);
  }
}
