/*
 * Declares user accounts, each with a role, an optional password and a list of accessible
 * experiment IDs, and the store that adds, removes and looks up users by name.
 */
using System.Collections.Generic;

namespace LabBench.Storage
{
    public interface IUserRecord
    {
        string Name { get; }

        UserType UserType { get; }

        bool PasswordProtected { get; }

        void SetPassword(string password);
        bool CheckPassword(string password);

        IList<string> Experiments { get; }

        bool Access(string id);

        void SetType(UserType userType);

        void AddExperiment(string id);

        void RemoveExperiment(string id);
    }

    public interface IUserStorage
    {
        IList<IUserRecord> Users { get; }

        IUserRecord Add(string name);

        void Remove(string name);

        bool Exists(string name);

        IUserRecord GetUser(string name);
    }
}
