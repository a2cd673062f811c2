/*
 * Holds a password as either a string or a byte array, with exactly one of the two set, and its
 * factory methods return null rather than an instance for null or empty input.
 */
namespace GrapeCity.Documents.Fonts
{
    internal class PasswordValue
    {
        public readonly string StringValue;
        public readonly byte[] BytesValue;

        private PasswordValue(string password)
        {
            StringValue = password;
        }

        private PasswordValue(byte[] password)
        {
            BytesValue = password;
        }

        public static PasswordValue FromString(string password)
        {
            // An empty string yields null just as a missing one does, so callers see no password
            // either way.
            if (string.IsNullOrEmpty(password))
                return null;
            return new PasswordValue(password);
        }

        public static PasswordValue FromBytes(byte[] password)
        {
            if (password == null || password.Length == 0)
                return null;
            return new PasswordValue(password);
        }
    }
}
