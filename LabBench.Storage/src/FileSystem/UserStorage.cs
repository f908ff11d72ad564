/*
 * Adapts a UserTable to IUserStorage by passing calls through. Users returns a fresh read-only
 * copy, GetUser gives null for an unknown name, and Add and Remove throw ArgumentException for a
 * duplicate or missing name.
 */
using System.Collections.Generic;

namespace LabBench.Storage.FileSystem
{
    public class UserStorage : IUserStorage
    {
        private readonly UserTable _table;

        public UserStorage(UserTable table)
        {
            _table = table;
        }

        public IList<IUserRecord> Users => _table.Users.ConvertAll(e => (IUserRecord)e).AsReadOnly();

        public IUserRecord Add(string name)
        {
            return _table.Add(name);
        }

        public void Remove(string name)
        {
            _table.Remove(name);
        }

        public bool Exists(string name)
        {
            return _table.Exists(name);
        }

        public IUserRecord GetUser(string name)
        {
            return _table.Exists(name) ? _table[name] : null;
        }
    }
}
