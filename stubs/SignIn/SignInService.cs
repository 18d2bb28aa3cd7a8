// Stand-in for the sign-in service behind ISystemController.Login/Logout, which is not part of this
// project: it always refuses.
namespace Mirovex.SignIn
{
    public static class SignInService
    {
        public static bool Login(string userName, string encryptedPassword, string encryptedKey)
        {
            return false;
        }

        public static bool Logout(string userName, string encryptedPassword, string encryptedKey)
        {
            return false;
        }
    }
}
