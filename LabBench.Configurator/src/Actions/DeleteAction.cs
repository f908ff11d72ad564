/* 
 * LabBench.Configurator
 * 
 * Delete a session
 * 
 */
using CommandLine;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Command-line verb "delete". The parser fills the properties below, then DoExecute runs with
    /// the signed-in user, which may be null. Deletion goes ahead only after the challenge sentence
    /// has been matched exactly.
    /// </summary>
    [Verb("delete", HelpText = "Delete one or all sessions from an experiment (use with extreme care!)")]
    public class DeleteAction : LabBenchAction
    {
        /// <summary>
        /// Required. DoExecute checks that it exists in StorageDB before anything else and returns
        /// 1 if it does not.
        /// </summary>
        [Option('e', "experiment", Required = true, HelpText = "ID of the exeperiment from which to one or all sessions")]
        public string ExperimentID { get; set; }

        /// <summary>
        /// When given, the interactive prompt is skipped and this value is compared directly with
        /// challengeAnswer. A non-empty value that does not match deletes nothing.
        /// </summary>
        [Option('o', "override-challenge", Required = false, Default = null, HelpText = "Provide the deletion challenge from the command line, to allow for scripts")]
        public string OverrideAnswer { get; set; }

        /// <summary>
        /// The exact sentence a user must supply before any deletion. The == comparison is ordinal
        /// and case-sensitive, so "i know what i am doing" is refused.
        /// </summary>
        private static readonly string challengeAnswer = "I know what I am doing";

        [Option('v', "verbose", Required = false, HelpText = "Verbose output")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Optional positional argument. Null or empty selects every session of the experiment, so
        /// omitting it turns a single delete into a bulk delete.
        /// </summary>
        [Value(0, HelpText = "Session ID (delete all sessions if empty)", MetaName = "session-id")]
        public string SessionID { get; set; }

        public override ConfigOperation Operation => ConfigOperation.DeleteSession;

        /// <summary>
        /// Returns 0 on success, and also when the wrong sentence is entered, because that branch
        /// leaves returnValue unchanged. Returns 1 when the experiment is missing or when anything
        /// inside the try block throws, which includes access denial and an unknown session ID.
        /// </summary>
        public override int DoExecute(IUserRecord user)
        {
            int returnValue = 0;

            if (StorageDB.Experiments.Exists(ExperimentID))
            {
                try
                {
                    // With a null user the access check is skipped entirely. Only Operator
                    // accounts are limited to the experiments they are granted; every other user
                    // type passes.
                    if (user != null)
                    {
                        if (user.UserType == UserType.Operator)
                        {
                            if (!user.Access(ExperimentID))
                                throw new InvalidOperationException("You do not have access to the experiment from which you are trying to delete sessions");
                        }
                    }

                    // The prompt appears only when no answer came from the command line. If
                    // Console.ReadLine returns null at end of input, that never equals the
                    // challenge, so nothing is deleted.
                    if (string.IsNullOrEmpty(OverrideAnswer))
                    {
                        if (string.IsNullOrEmpty(SessionID))
                        {
                            Console.WriteLine("You are about to delete all the sessions in the experiment [ " + ExperimentID + " ]");
                        }
                        else
                        {
                            Console.WriteLine("You are about to the session [ " + SessionID + " ] in the experiment [ " + ExperimentID + " ]");
                        }
                        Console.WriteLine();
                        Console.WriteLine("If you are sure about this, then enter the following:");
                        Console.WriteLine("   " + challengeAnswer);
                        Console.WriteLine();

                        Console.Write(">");
                        OverrideAnswer = Console.ReadLine();
                    }

                    // The text must match excatly to delete the data, so we might as well just 
                    // do the match here, and not call into the delete functions.
                    if (OverrideAnswer == challengeAnswer)
                    {
                        IExperimentRecord experiment = StorageDB.Experiments.GetRecord(ExperimentID);
                        ISessionStorage sessionStorage = StorageDB.GetSessionStorage(experiment);

                        // An empty session ID takes the bulk path. Each session is removed and,
                        // with --verbose, its ID is printed after its removal.
                        if (string.IsNullOrEmpty(SessionID))
                        {
                            Console.WriteLine("Deleting all sessions");
                            foreach (var session in sessionStorage.Sessions)
                            {
                                sessionStorage.Remove(session);
                                if (Verbose)
                                {
                                    Console.WriteLine("  " + session.ID);              
                                }
                            }
                        }
                        else
                        {
                            // Existence is checked before lookup. A missing ID throws; the catch
                            // below turns that into exit code 1 with the message printed under
                            // "Failed to remove experiment:".
                            if (sessionStorage.Exists(SessionID))
                            {
                                var session = sessionStorage.GetRecord(SessionID);
                                sessionStorage.Remove(session);
                                Console.WriteLine("Session [ " + SessionID + " ] deleted.");
                            }
                            else
                            {
                                throw new InvalidOperationException("Session [ " + SessionID + " ] does not exists");
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine();
                        Console.WriteLine("You entered the wrong sentence, and I will not delete the data");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to remove experiment:");
                    Console.WriteLine(e.Message);
                    returnValue = 1;
                }

            }
            else
            {
                Console.WriteLine("Experiment [ {0} ] does not exists", ExperimentID);
                returnValue = 1;
            }

            return returnValue;
        }
    }
}
