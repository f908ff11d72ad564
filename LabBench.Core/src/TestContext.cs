/*
 * Holds one static context shared by running tests: results keyed by test ID, evaluated defines,
 * devices and the asset manager. Create builds the instance from the given results, defines and
 * assets. Initialize must follow; it calls every registered consumer and fills the defines with
 * the language, each define's value, and the session name and date. Every static accessor except
 * the Current getter throws when Create has not run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Core {
    public class TestContext {

        private static TestContext _instance;
        private static readonly List<ITestContextConsumer> _consumers = new List<ITestContextConsumer>();
        public static void AddConsumer(ITestContextConsumer consumer) => _consumers.Add(consumer);
        public static bool Initialized { get => (_instance == null) ? false : _instance.isInitialized; }
        private readonly List<Definition> _defines;
        private readonly Dictionary<string, object> _results;
        private readonly AssetManager _assets;
        private readonly Dictionary<string, object> _devices = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _defineDict = new Dictionary<string, object>();
        private bool isInitialized = false;
        private Result _current = null;

        public static void Create(Dictionary<string, object> results, Definition[] defines, AssetManager assets) {
            _instance = new TestContext(results, defines, assets);
            _instance.isInitialized = true;
        }

        public static void Initialize(string sessionName, string languageCode) {
            if (_instance == null) throw new InvalidOperationException("TestContext is not created");

            var now = DateTime.Now;
            _consumers.ForEach(c => c.InitializeContext());

            // Entries go in with Add, so a define ID that repeats another key, or a second
            // Initialize on the same instance, throws ArgumentException.
            if (!string.IsNullOrEmpty(languageCode)) _instance._defineDict.Add("Language", languageCode);

            _instance._defines.ForEach(d => _instance._defineDict.Add(d.ID, d.GetValue()));
            _instance._defineDict.Add("SESSION_NAME", sessionName);
            // Stores only the date part of the current local time, as an eight-digit yyyyMMdd
            // string.
            _instance._defineDict.Add("SESSION_TIME", now.ToString("yyyyMMdd"));
            _instance.isInitialized = true;
        }

        private TestContext(Dictionary<string, object> results, Definition[] defines, AssetManager assets) {
            _results = results;
            // A null defines array becomes an empty list. The results dictionary is kept as the
            // passed reference, so Update writes into the caller's dictionary.
            _defines = defines?.ToList() ?? new List<Definition>();
            _assets = assets;
        }

        public static void Update(Result result) {
            if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized");
            // Adds or replaces the entry for the result's ID, so the latest result for each test
            // wins.
            if (_instance._results.ContainsKey(result.ID)) {
                _instance._results[result.ID] = result;
            } else {
                _instance._results.Add(result.ID, result);
            }
        }

        public static bool ResultExists(string id) {
            if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized");
            if (!_instance._results.ContainsKey(id)) return false;
            // A NullResult entry counts as missing.
            return !(_instance._results[id] is NullResult);
        }

        /// <summary>
        /// The getter returns null when no context exists, while the setter throws.
        /// </summary>
        public static Result Current { get => _instance?._current; set { if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized"); _instance._current = value; } }
        public static Dictionary<string, object> Results { get { if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized"); return _instance._results; } }
        public static Dictionary<string, object> Defines { get { if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized"); return _instance._defineDict; } }
        public static Dictionary<string, object> Devices { get { if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized"); return _instance._devices; } }
        public static AssetManager Assets { get { if (_instance == null) throw new InvalidOperationException("TestContext has not been initialized"); return _instance._assets; } }
    }
}
