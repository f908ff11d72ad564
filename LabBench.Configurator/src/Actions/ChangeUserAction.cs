/*
 * Changes a user's type or password, working on the caller's record given to DoExecute. Operation
 * selects a type change when -c is set and otherwise a password change when -p is set. Both
 * methods fetch the subject record first and then apply their permission rules. Both return 0
 * whenever they do not throw, even when access control is disabled or the password prompt gives
 * up.
 */
using LabBench.Storage;
using System;
using System.Linq;

using CommandLine;

namespace LabBench.Configurator.Actions
{
    [Verb("user", HelpText = "Change a user")]
    public class ChangeUserAction : LabBenchAction
    {
        /// <summary>
        /// -c and -t share the "type" set while -p has its own, so -t is accepted only together
        /// with -c.
        /// </summary>
        [Option('c', "change", SetName = "type", Default = false, HelpText = "Change the type of a user")]
        public bool UserTypeChange { get; set; }

        [Option('p', "password", SetName = "password", Default = false, HelpText = "Change the password of a user")]
        public bool PasswordChange { get; set; }
        
        [Option('t', "type", SetName = "type", Required = false, Default = 0, HelpText = "Type of user (0: Operator, 1: Investigator, or 2: Administrator)")]
        public int UserTypeValue { get; set; }
        
        /// <summary>
        /// ID defaults to an empty string, and that empty string is what gets passed to
        /// GetUserRecord.
        /// </summary>
        [Value(0, MetaName = "ID", Default = "", HelpText = "ID of the user to change")]
        public string ID { get; set; }

        /// <summary>
        /// The subject is looked up and the new type parsed before the permission check. Only an
        /// Administrator may change a type, and not their own, so an administrator account cannot
        /// demote itself. The message shows the old and the new type.
        /// </summary>
        private int ChangeUserType(IUserRecord user)
        {
            if (AccessControl.Enabled)
            {
                // retrieving the user to be changed
                var subject = AccessControl.GetUserRecord(ID);

                var type = ParseUserType(UserTypeValue);
                
                // only administrators can change the user type
                if (user.UserType != UserType.Administrator)
                    throw new InvalidOperationException("You must be an administrator to change the type of a user");

                // Self is detected by comparing record names.
                if (subject.Name == user.Name)
                    throw new InvalidOperationException("You cannot change the type of your own account");

                var oldType = subject.UserType;

                subject.SetType(type);

                Console.WriteLine(string.Format("Type of user account [ {0} ] changed from [ {1} ] to [ {2} ]", ID, oldType, type));

            }
            else
            {
                Console.WriteLine("Access control not enabled for this installation of LabBench");
            }

            return 0;
        }

        /// <summary>
        /// Anyone can change their own password; only an Administrator can change another user's.
        /// </summary>
        private int ChangePassword(IUserRecord user)
        {
            // When TrySetPassword fails, nothing is changed or printed, and the method still
            // returns 0.
            if (AccessControl.Enabled)
            {
                // retrieving the user to be changed
                var subject = AccessControl.GetUserRecord(ID);

                // users can always change their own password
                if (user.Name == subject.Name)
                {
                    if (AccessControl.TrySetPassword(out string password))
                    {
                        subject.SetPassword(password);

                        Console.WriteLine();
                        Console.WriteLine("Password updated");
                    }
                }
                else
                {
                    // only administrators can change the password of others
                    if (user.UserType != UserType.Administrator)
                        throw new InvalidOperationException("Only administrators can change the password of another user's account");

                    if (AccessControl.TrySetPassword(out string password))
                    {
                        subject.SetPassword(password);

                        Console.WriteLine();
                        Console.WriteLine("Password updated");
                    }
                }


            }
            else
            {
                Console.WriteLine("Access control not enabled for this installation of LabBench");
            }

            return 0;
        }


        public override ConfigOperation Operation
        {
            get
            {
                if (UserTypeChange)
                    return ConfigOperation.ChangeUserType;

                if (PasswordChange)
                    return ConfigOperation.ChangeUserPassword;

                return ConfigOperation.Invalid;
            }
        }

        public override int DoExecute(IUserRecord record)
        {
            switch (Operation)
            {
                case ConfigOperation.ChangeUserType:
                    return ChangeUserType(record);
                case ConfigOperation.ChangeUserPassword:
                    return ChangePassword(record);
                default:
                    throw new ArgumentException(string.Format("Invalid operation: {0}", Operation));
            }
        }
    }
}
