using LabBench.Storage;
using LabBench.Storage.FileSystem;
using System;
using System.Text;

namespace LabBench.Configurator
{
    /// <summary>
    /// The user accounts of the storage; access control is on for file storage. While no account
    /// exists a verb runs with no user, so the first administrator can be added. Names and
    /// passwords are read from the console, or line by line from standard input when it is
    /// redirected, so a script can drive the verbs.
    /// </summary>
    public static class AccessControl
    {
        private const int Attempts = 3;

        public static bool Enabled => LocalStorage.StorageMethod is FileStorageMethod;

        /// <summary>
        /// Throws for an unknown name.
        /// </summary>
        public static IUserRecord GetUserRecord(string name) =>
            StorageDB.Users.GetUser(name) ?? throw new ArgumentException("User [ " + name + " ] does not exists");

        /// <summary>
        /// Asks for the name and password of the user running the verb; null while access control
        /// is off or no account exists. A wrong password throws.
        /// </summary>
        public static IUserRecord Login()
        {
            if (!Enabled || StorageDB.Users.Users.Count == 0)
                return null;

            var user = GetUserRecord(Read("Username: ", false) ?? "");

            if (!user.CheckPassword(Read("Password: ", true) ?? ""))
                throw new UnauthorizedAccessException("Wrong password for user [ " + user.Name + " ]");

            return user;
        }

        /// <summary>
        /// Asks for a new password and its confirmation; false after three mismatches or at the end
        /// of the input. An empty password is allowed.
        /// </summary>
        public static bool TrySetPassword(out string password)
        {
            for (int i = 0; i < Attempts; ++i)
            {
                password = Read("New password: ", true);

                if (password == null)
                    break;

                if (password == Read("Confirm password: ", true))
                    return true;

                Console.WriteLine("The passwords do not match");
            }

            password = null;
            return false;
        }

        /// <summary>
        /// Hidden text is not echoed on the console. Null at the end of redirected input.
        /// </summary>
        private static string Read(string prompt, bool hidden)
        {
            Console.Write(prompt);

            if (Console.IsInputRedirected)
            {
                var line = Console.ReadLine();
                Console.WriteLine();
                return line;
            }

            if (!hidden)
                return Console.ReadLine();

            var text = new StringBuilder();
            for (var key = Console.ReadKey(true); key.Key != ConsoleKey.Enter; key = Console.ReadKey(true))
            {
                if (key.Key != ConsoleKey.Backspace)
                    text.Append(key.KeyChar);
                else if (text.Length > 0)
                    text.Length--;
            }

            Console.WriteLine();
            return text.ToString();
        }
    }
}
