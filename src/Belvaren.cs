using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Util;
using Rebar.Sauron;
using Rebar;

using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Belvaren provides live-configuration for gameplay related variables
/// and timings.
/// </summary>
public class Belvaren {
    public const string DefaultURL = "http://belvaren.example/belvaren/belvaren_{0}.plist.gz";
    public const string TestURL = "http://s3.amazonaws.com/belvaren-bucket.example/belvaren/belvaren_{0}.plist.gz";
    public const string LoadedNotification = "BelvarenLoaded";

    /// <summary>
    /// Length of the signature at the end of the belvaren file. We have a
    /// fixed length since it's always a 2048-bit RSA signature.
    /// </summary>
    private const int SignatureLength = 256;

    /// <summary>
    /// My platform, which is "android" or "iOS".
    /// Darn thing that's only lowercase...
    /// </summary>
#if UNITY_ANDROID
    private const char MyPlatform = 'a';
#elif UNITY_IOS
    private const char MyPlatform = 'i';
#else
    private const char MyPlatform = '_';
#endif

    /// <summary>
    /// The currently active belvaren object. This is the instance for a high
    /// level singleton. During the application lifecycle, at most one copy of
    /// Belvaren will exist. (This doesn't mean that there could never be another,
    /// but rather that we keep no reference to it in this variable; objects,
    /// generally won't see changes in the belvaren if they keep a copy of the
    /// old one around.)
    /// </summary>
    private static Belvaren instance;

    private Evaluator evaluator;
    private int revision;
    private List<string> sortedKeys;
    private BelvarenTime evaluationTime;
    private bool evaluating;
    private Evaluator overrideEvaluator;
    private static int myVersionNumber;
    private Dictionary<string, BelvarenVariable> variables = new Dictionary<string, BelvarenVariable>();
    private Dictionary<string, BelvarenEvent> events = new Dictionary<string, BelvarenEvent>();

    private Belvaren(Dictionary<string, object> root) {
        if (root == null) {
            Debug.LogError("No belvaren available. Many things will not work correctly.");
        } else {
            Load(root);
        }
    }

    public static Belvaren Instance {
        get {
            return instance;
        }
        private set {
            if (!ThreadingUtil.Instance.IsMainThread) {
                throw new Exception("Don't do this on a background thread. It isn't safe.");
            }
            if (value != instance) {
                if (instance != null) {
                    instance.Unload();
                }
                instance = value;
                if (value != null) {
                    value.LoadVariables();
                    NotificationCenter.DefaultCenter.PostNotification(LoadedNotification, null);
                }
            }
        }
    }

    /// <summary>
    /// Set things up to download the latest belvaren data automatically and
    /// provide application services with the latest info.
    /// </summary>
    public static void Initialize() {
        myVersionNumber = ParseAppVersionNumber("1.6.3");
        EvaluatorVariables.Instance.SetVariable("season", GetSeason);
        EvaluatorVariables.Instance.SetVariable("series", GetSeries);
        EvaluatorVariables.Instance.SetVariable("game", GetGame);
        EvaluatorVariables.Instance.SetVariable("period", GetPeriod);
        EvaluatorVariables.Instance.SetVariable("shot", GetShot);
        EvaluatorVariables.Instance.SetVariable("level", GetLevel);
        var root = LoadRootObject(ReadCachedFile());
        if (root == null) {
            root = LoadRootObject(ReadBuiltinFile());
        }
        if (root == null) {
            Debug.LogError("No valid belvaren. This is a very serious error!");
            DisplayErrorMessageUntilBelvarenLoads();
            Instance = new Belvaren(new Dictionary<string, object>()); // until a valid one loads, every value keeps its default
        } else {
            Instance = new Belvaren(root);
        }
        NotificationCenter.DefaultCenter.AddObserver(SauronConfigLoaded, Sauron.ConfigurationLoadedNotification, Sauron.Instance);
        CheckRevisionAndDownloadNewConfigIfNecessary();
    }

    private static void SauronConfigLoaded(Notification note) {
        ThreadingUtil.Instance.RunOnUnityMainThread(() => CheckRevisionAndDownloadNewConfigIfNecessary());
    }

    /// <summary>
    /// Checks the sauron config revision versus the loaded config's revision number,
    /// and downloads a new config if there's a new one available.
    /// </summary>
    private static void CheckRevisionAndDownloadNewConfigIfNecessary(bool downloadEvenIfNotNecessary = false) {
        var sauron = Sauron.Instance;
        if (sauron == null) {
            return;
        }
        var belvarenInfo = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>("belvaren", null);
        int requestedRevision = belvarenInfo.Get<int, string, object>("revision", 0);
        if (downloadEvenIfNotNecessary || instance == null || instance.revision < requestedRevision) {
            string url = belvarenInfo.Get<string, string, object>("url", null);
            if (url == null) {
                url = string.Format(DefaultURL, requestedRevision);
            }

            ThreadingUtil.Instance.RunLater(DownloadFile(requestedRevision, url, downloadEvenIfNotNecessary), 0);
        }
    }

    public static void DownloadCurrentBelvarenRevisionAgain() {
        CheckRevisionAndDownloadNewConfigIfNecessary(true);
    }
    
    /// <summary>
    /// Downloads the belvaren from the specified URL.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private static IEnumerator DownloadFile(int revision, string url, bool forceLoad) {
        WWW download = new WWW(url);
        yield return download;

        if (string.IsNullOrEmpty(download.error)) {
            var result = download.bytes;
            if (forceLoad || instance == null || instance.revision < revision) {
                var root = LoadRootObject(result);
                if (root != null) {
                    Instance = new Belvaren(root);
                    UpdateCachedFile(result);
                }
            }
        }
    }

    #pragma warning disable 162
    public static void Download(int revision, string url) {
        // Since we're not running this in a game object or component, we must use the
        // threading util to launch tasks with coroutines
        ThreadingUtil.Instance.RunLater(DownloadFile(revision, url, true), 0);
    }
    #pragma warning restore 162

    public static void ReloadBuiltinBelvaren() {
        var root = LoadRootObject(ReadBuiltinFile());
        if (root != null) {
            Instance = new Belvaren(root);
            File.Delete(CachedBelvarenPath);
        }
    }

    private static string CachedBelvarenPath {
        get {
            return Path.Combine(ApplicationUtils.PersistentDataPath, "belvaren.plist.gz");
        }
    }

    private static void UpdateCachedFile(byte[] result) {
        try {
            File.WriteAllBytes(CachedBelvarenPath, result);
        } catch (Exception e) {
            Debug.Log("Error caching belvaren file: " + e);
        }
    }

    private static byte[] ReadCachedFile() {
        try {
            return File.ReadAllBytes(CachedBelvarenPath);
        } catch (Exception) {
            // No problem
        }
        return null;
    }

    #region Typical member variables
    /// <summary>
    /// All inventory items present in the belvaren. Use this to get more
    /// information about a particular item owned by the user, or to get
    /// a list of items owned by the user.
    /// </summary>
    public InventoryItemDatabase Inventory {
        get;
        private set;
    }

    /// <summary>
    /// All ephemeral inventory items present in the belvaren. Use this to get more
    /// information about a particular item owned by the user, or to get
    /// a list of items owned by the user.
    /// </summary>
    public EphemeralInventoryItemDatabase EphemeralInventory {
        get;
        private set;
    }

    /// <summary>
    /// Everything available for purchase in the game. Use this to get more
    /// information about a particular item available for purchase, or to get a list
    /// of everything purchaseable. You cannot get items users already own by
    /// querying this database.
    /// </summary>
    public StoreItemDatabase Store {
        get;
        private set;
    }

    /// <summary>
    /// Database of promo codes that can be redeemed by users.
    /// 
    /// Please only edit this database on a background thread or you're going to get
    /// deadlocks pretty fast. Trust me, I've been there.
    /// </summary>
    public PromoCodeDatabase PromoCodes {
        get;
        private set;
    }

    public InAppPurchaseDatabase InAppPurchases {
        get;
        private set;
    }

    /// <summary>
    /// Currently this merely notes flash sales. Most notably, this lets us compute
    /// what our current "happy hour" sale is.
    /// </summary>
    public Dictionary<string, object> Sale {
        get;
        private set;
    }

    public Dictionary<string, object> DailySmash {
        get;
        private set;
    }

    public Dictionary<string, object> Versus {
        get;
        private set;
    }

    public Dictionary<string, object> BonusGames {
        get;
        private set;
    }

    public Dictionary<string, object> DifficultyMultiplier {
        get;
        private set;
    }

    /// <summary>
    /// Contains the possible plays that a user can get as rewards with one point.
    /// </summary>
    public List<PlayReward> PlayRewards {
        get;
        private set;
    }

    public PlayReward GetPlayReward(int id) {
        foreach (PlayReward reward in PlayRewards) {
            if (reward.ID == id) {
                return reward;
            }
        }
        return null;
    }

    public List<TargetType> TargetTypes {
        get;
        private set;
    }

    public List<TargetMovement> TargetMovements {
        get;
        private set;
    }
    #endregion

    #region Game Configuration Data
    public List<Play> Plays {
        get;
        private set;
    }

    /// <summary>
    /// Special plays are those that don't ever show up normally, but there are
    /// special triggers to force specific plays to show up.
    /// </summary>
    public List<SpecialPlay> SpecialPlays {
        get;
        private set;
    }

    /// <summary>
    /// The games define what happens in a play with respect to number of targets,
    /// duration of the animation/etc. Note that a play simulation may pick different
    /// games to run in response to what a user is doing.
    /// </summary>
    public IPlayCollectionNode Games {
        get;
        private set;
    }

    public List<EvaluatedQuest> PeriodOverQuests {
        get;
        private set;
    }
    
    public List<EvaluatedQuest> GameOverQuests {
        get;
        private set;
    }

    public List<EvaluatedQuest> SeriesOverQuests {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// This yields the built-in default belvaren. It's good to have it
    /// present if the user doesn't get the first download. That said, it
    /// should not be edited, and generally will never be used unless you are
    /// offline all the time and/or we did something *very* wrong.
    /// </summary>
    private static byte[] ReadBuiltinFile() {
        TextAsset belvarenFile = Resources.Load<TextAsset>("belvaren.plist.gz");
        if (belvarenFile == null) {
            return null;
        }
        return belvarenFile.bytes;
    }

    /// <summary>
    /// This parses the Belvaren data from the downloaded belvaren. It returns
    /// null if the signature does not check out. Otherwise, it transforms the
    /// data from the server into our format.
    /// </summary>
    /// <param name="gzipped"></param>
    /// <returns></returns>
    private static Dictionary<string, object> LoadRootObject(byte[] gzipped) {
        if (gzipped == null) {
            return null;
        }
        byte[] bytes = null;
        try {
            bytes = GZipUtil.Decompress(gzipped);
        } catch (GZipException e) {
            Debug.LogError("Error decompressiong belvaren data (probably means either no data or corrupt data): " + e);
        }
        if (bytes == null || !Validate(bytes)) {
            // Nope, we got something else instead.
            return null;
        }

        var root = new PropertyList(bytes, 0, bytes.Length).RootObject as Dictionary<string, object>;
        if (root != null) {
            string compatibility = root.Get<string, string, object>("compatibility", null);
            if (compatibility != null && !CheckCompatibility(compatibility)) {
                Debug.LogWarning("Belvaren compatibility check failed: " + compatibility);
                return null;
            }
        }
        return root;
    }

    /// <summary>
    /// Takes a belvaren file and verifies that it is signed correctly.
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private static bool Validate(byte[] bytes) {
        // While I could write something generic that splits apart an arbitrary
        // file, doing all the offset bookkeeping that would entail, we always
        // have the same file format. Just pull the numbers out directly and
        // be done with it.
        //
        // The laziest of all, reading as an int then byte-swapping would, getting
        // me the exact opposite of what I want, since the file was formatted as a
        // BigEndian, 32-bit int, not just two shorts which would be preserved.
        if (bytes.Length < 8) {
            return false;
        }
        int footerOffset = bytes.Length - 8;
        int length = (bytes[footerOffset + 4] << 24) | (bytes[footerOffset + 5] << 16) | (bytes[footerOffset + 6] << 8) | bytes[footerOffset + 7];
        if (length < SignatureLength || length > bytes.Length) {
            return false;
        }

        // Now we need to SHA-512 hash everything but the length/footer and the signature. This yields us the
        // hash that we should have received from the server.
        int signatureOffset = length - SignatureLength;
        SHA512 sha512 = SHA512.Create();
        sha512.TransformBlock(bytes, 0, signatureOffset, bytes, 0);
        sha512.TransformFinalBlock(bytes, signatureOffset + SignatureLength, bytes.Length - SignatureLength - signatureOffset);
        byte[] hash = sha512.Hash;

        // And now we need to pull just the signature out.
        byte[] signature = new byte[SignatureLength];
        Array.Copy(bytes, signatureOffset, signature, 0, SignatureLength);

        // Now the native C# parts. First we import our public key.
        var csp = new RSACryptoServiceProvider();

        RSAParameters rsaParams;
        #pragma warning disable 162
        rsaParams = new RSAParameters();
        #pragma warning restore 162
        // Public key modulus
        rsaParams.Modulus = new byte[] {0x00 /* RSA public key modulus placeholder */};
        // Public key exponent: 65537
        rsaParams.Exponent = new byte[] {0x01,0x00,0x01};
        // Now we have a public key, so we can use a formatter to verify the signature.
        try {
            csp.ImportParameters(rsaParams);
        } catch (CryptographicException) {
            return false; // a key that cannot be imported checks no signature
        }
        var formatter = new RSAPKCS1SignatureDeformatter(csp);
        formatter.SetHashAlgorithm("SHA512");
        return formatter.VerifySignature(hash, signature);
    }

    private void Load(Dictionary<string, object> root) {
        RemoveIncompatibleDictionaries(root);

        evaluator = new Evaluator();

        var values = root.Get<Dictionary<string, object>, string, object>("values");
        if (values == null) {
            Debug.LogError("Invalid belvaren file. No value data.");
        } else {
            LoadBelvarenValues(values);
        }

        var events = root.Get<Dictionary<string, object>, string, object>("events");
        if (events == null) {
            Debug.LogError("Invalid belvaren file. No event data.");
        } else {
            LoadBelvarenEvents(events);
        }

        revision = root.Get<int, string, object>("revision", 0);

        // Give each of our parts a chance to load themselves.
        InAppPurchases = new InAppPurchaseDatabase(root.Get<List<object>, string, object>("iap"), evaluator, this);
        Inventory = new InventoryItemDatabase(root.Get<List<object>, string, object>("inventory"), evaluator, this);
        EphemeralInventory = new EphemeralInventoryItemDatabase(root.Get<List<object>, string, object>("expirables"), evaluator, this);
        Store = new StoreItemDatabase(root.Get<List<object>, string, object>("store"), evaluator, this);
        PromoCodes = new PromoCodeDatabase(root.Get<List<object>, string, object>("promoCodes"), evaluator, this);
        Sale = root.Get<Dictionary<string, object>, string, object>("sale");
        DailySmash = root.Get<Dictionary<string, object>, string, object>("dailySmash");
        Versus = root.Get<Dictionary<string, object>, string, object>("versus");
		BonusGames = root.Get<Dictionary<string, object>, string, object>("bonusGames");
        DifficultyMultiplier = root.Get<Dictionary<string, object>, string, object>("difficultyMultiplier");
        PlayRewards = LoadRewards(root.GetList<string>("playRewards"));

        var targets = root.GetChildDictionary("targets");
        if (targets == null) {
            Debug.LogError("Invalid belvaren file. No targets data.");
        } else {
            TargetTypes = LoadTargetTypes(targets.GetList<string>("styles"));
            TargetMovements = LoadTargetMovements(targets.GetList<string>("movements"));
        }

        Plays = LoadPlays(root.GetList<string>("plays"));
        Games = LoadGames(new IndexPath (), root.GetList<string>("games"));
        SpecialPlays = LoadSpecialPlays(root.GetList<string>("specialPlays"));
        var quests = root.GetChildDictionary("quests");
        if (quests != null) {
            PeriodOverQuests = LoadQuests(quests.GetList<string>("period"));
            GameOverQuests = LoadQuests(quests.GetList<string>("game"));
            SeriesOverQuests = LoadQuests(quests.GetList<string>("series"));
        }
    }

    private void LoadBelvarenValues(Dictionary<string, object> values, string path = null) {
        foreach (KeyValuePair<string, object> valueEntry in values) {
            if (valueEntry.Key.Contains(".")) {
                Debug.LogError("Invalid belvaren variable name: " + valueEntry.Key);
                continue;
            }
            if (valueEntry.Value is Dictionary<string, object>) {
                string childPath = (path == null ? valueEntry.Key : path + valueEntry.Key) + ".";
                LoadBelvarenValues(valueEntry.Value as Dictionary<string, object>, childPath);
            } else if (valueEntry.Value is List<object>) {
                string valueName = path == null ? valueEntry.Key : path + valueEntry.Key;
                LoadBelvarenValue(valueName, (List<object>)valueEntry.Value);
            }
        }
    }

    private void LoadBelvarenValue(string valueName, List<object> beatDictsList) {
        var variable = new BelvarenVariable();
        variables[valueName] = variable;
        foreach (object beatDict in beatDictsList) {
            if (beatDict is Dictionary<string, object>) {
                try {
                    var beat = new Beat((Dictionary<string, object>)beatDict, evaluator);
                    variable.AddBeat(beat);
                } catch (Exception e) {
                    Debug.Log("Invalid beat in " + valueName + ": " + e);
                }
            }
        }
        if (!variable.HasBeats) {
            // We need to remove this value, because it's doesn't have any beats.
            variables.Remove(valueName);
        }
    }

    private void LoadBelvarenEvents(Dictionary<string, object> events) {
        foreach (KeyValuePair<string, object> eventEntry in events) {
            if (eventEntry.Value is List<object>) {
                string eventName = eventEntry.Key;
                LoadBelvarenEvent(eventName, (List<object>)eventEntry.Value);
            }
        }
    }

    private void LoadBelvarenEvent(string eventName, List<object> list) {
        var variable = new BelvarenEvent();
        events[eventName] = variable;
        foreach (object beatDict in list) {
            if (beatDict is Dictionary<string, object>) {
                try {
                    var beat = new EventBeat((Dictionary<string, object>)beatDict);
                    variable.AddBeat(beat);
                } catch (Exception e) {
                    Debug.Log("Invalid beat in " + eventName + ": " + e);
                }
            }
        }
    }

    private List<TargetType> LoadTargetTypes(List<object> list) {
        var returned = new List<TargetType>();
        if (list == null) {
            Debug.LogError("Invalid belvaren file. No target styles.");
            return returned;
        }
        int num = 0;
        foreach (object item in list) {
            TargetType type;
            if (item is Dictionary<string, object>) {
                try {
                    type = new TargetType((Dictionary<string, object>)item);
                } catch (Exception e) {
                    Debug.LogWarning("Skipping target type at " + num + " because an exception occurred loading it: " + e);
                    type = null;
                }
            } else {
                Debug.LogWarning("Skipping invalid target type definition at " + num);
                type = null;
            }
            if (type == null) {
                // Only null if we're skipping it because of some error.
                type = new TargetType("Large", 1);
            }
            returned.Add(type);
            num++;
        }
        return returned;
    }

    private List<TargetMovement> LoadTargetMovements(List<object> list) {
        var returned = new List<TargetMovement>();
        if (list == null) {
            Debug.LogError("Invalid belvaren file. No target movements.");
            return returned;
        }
        int num = 0;
        foreach (object item in list) {
            TargetMovement movement;
            if (item is Dictionary<string, object>) {
                try {
                    movement = new TargetMovement((Dictionary<string, object>)item);
                } catch (Exception e) {
                    Debug.LogWarning("Skipping target movement at " + num + " because an exception occurred loading it: " + e);
                    movement = null;
                }
            } else {
                Debug.LogWarning("Skipping invalid target movement definition at " + num);
                movement = null;
            }
            if (movement == null) {
                // We got one with a null, which is because of an error. Insert a dummy, basic movement.
                movement = new TargetMovement(Vector2.zero);
            }
            returned.Add(movement);
            num++;
        }
        return returned;
    }

    private List<Play> LoadPlays(List<object> list) {
        List<Play> returned = new List<Play>();
        if (list == null) {
            Debug.LogError("Invalid belvaren file. No plays.");
            return returned;
        }
        int num = 0;
        foreach (object item in list) {
            Play play;
            if (item is Dictionary<string, object>) {
                try {
                    play = Play.CreatePlay(num, item as Dictionary<string, object>, this);
                } catch (Exception e) {
                    Debug.LogWarning("Skipping play at " + num + " because an exception occurred loading it: " + e);
                    play = null;
                }
            } else {
                Debug.LogError("Entry " + num + " in plays list is not a dictionary");
                play = null;
            }
            if (play == null) {
                // Only null if we're skipping it because of some error.
                play = new Play(1, null, false, false);
            }
            returned.Add(play);
            num++;
        }
        return returned;
    }

    private IPlayCollectionNode LoadGames(IndexPath location, List<object> list, List<object> weightsList = null) {
        if (list == null) {
            Debug.LogError("Invalid belvaren file. No games data.");
            return new PlayCollectionBranch(null);
        }
        var games = new List<IPlayCollectionNode>();
        var weights = weightsList == null ? null : new List<float>();
        int index = 0;
        foreach (object item in list) {
            IndexPath myLocation = new IndexPath(location, (uint)index);
            if (weightsList != null) {
                weights.Add((float)Convert.ToDecimal(weightsList[index]));
            }
            IPlayCollectionNode gamesList;
            if (item is List<object>) {
                gamesList = LoadGames(myLocation, (List<object>)item);
            } else if (item is Dictionary<string, object>) {
                Dictionary<string, object> dict = item as Dictionary<string, object>;
                if (dict.ContainsKey("plays")) {
                    PlayCollection playCollection = PlayCollection.CreateCollection(myLocation, dict, this);
                    if (playCollection != null) {
                        gamesList = new PlayCollectionLeaf(playCollection);
                    } else {
                        gamesList = null;
                    }
                } else if (dict.ContainsKey("children") && dict.ContainsKey("weights")) {
                    List<object> array = dict.GetList<string>("children");
                    List<object> weightsArray = dict.GetList<string>("weights");
                    gamesList = LoadGames(myLocation, array, weightsArray);
                } else {
                    Debug.LogError("Skipping invalid game at " + myLocation);
                    gamesList = null;
                }
            } else {
                Debug.LogError("Skipping invalid game at " + myLocation);
                gamesList = null;
            }
            if (gamesList != null) {
                games.Add(gamesList);
            }
            ++index;
        }
        if (weights == null) {
            return new PlayCollectionBranch(games.ToArray());
        } else {
            return new RandomPlayCollectionBranch(games.ToArray(), weights.ToArray());
        }
    }

    private List<SpecialPlay> LoadSpecialPlays(List<object> list) {
        List<SpecialPlay> returned = new List<SpecialPlay>();
        
        if (list == null) {
            Debug.LogWarning("Likely invalid belvaren file. No special plays.");
            return returned;
        }
        foreach (var item in list) {
            var dict = item as Dictionary<string, object>;
            if (dict != null) {
                returned.Add(new SpecialPlay(dict, this));
            } else {
                // While unlikely, this state is technically possible.
                Debug.LogError("Invalid special play definition: " + item);
            }
        }
        return returned;
    }
    
    private List<EvaluatedQuest> LoadQuests(List<object> list) {
        var returned = new List<EvaluatedQuest>();
        if (list != null) {
            foreach (object item in list) {
                if (item is Dictionary<string, object>) {
                    returned.Add(new EvaluatedQuest (item as Dictionary<string, object>, evaluator));
                }
            }
        }
        return returned;
    }

    private List<PlayReward> LoadRewards(List<object> list) {
        var returned = new List<PlayReward>();
        if (list != null) {
            foreach (object item in list) {
                Dictionary<string, object> dict = item as Dictionary<string, object>;
                if (dict != null) {
                    returned.Add(new PlayReward(dict, this));
                }
            }
        }
        return returned;
    }
    #region Evaluation
    /// <summary>
    /// Provides the revision number of this instance of Belvaren
    /// </summary>
    public int Revision {
        get {
            return revision;
        }
    }

    /// <summary>
    /// An enumerable for the variables in this belvaren, sorted by name.
    /// </summary>
    public IEnumerable<string> EnumerateSortedVariables {
        get {
            if (sortedKeys == null) {
                sortedKeys = new List<string>(variables.Keys);
                sortedKeys.Sort();
            }
            return sortedKeys;
        }
    }

    /// <summary>
    /// The evaluator that should be used instead of the default one in the belvaren. Don't touch this. 
    /// </summary>
    public Evaluator OverrideEvaluator {
        get {
            return overrideEvaluator ?? evaluator;
        }
    }

    /// <summary>
    /// Gets the value of a variable for the provided time. The time is typically the current time. If you're not sure
    /// what this means, you have no business using a singleton instance of Belvaren anyway.
    /// </summary>
    /// <param name='variableName'>Variable name.</param>
    /// <param name='time'>Time.</param>
    /// <param name='gameWithOverrides'>The game to apply overrides from. Defaults to null which means no overridden values.</param>
    /// <param name="defaultValue">Default value.</param>
    public double GetValue(string variableName, BelvarenTime time, Game gameWithOverrides = null, double defaultValue = 0) {
        double overriddenValue;
        if (GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.TryGetValue(variableName, out overriddenValue)) {
            return overriddenValue;
        }

        this.evaluationTime = time;
        this.evaluating = true;
        BelvarenVariable variable = variables.Get<BelvarenVariable, string, BelvarenVariable>(variableName, null);
        double returnedValue;
        if (variable == null) {
            returnedValue = defaultValue;
        } else {
            overrideEvaluator = gameWithOverrides == null ? this.evaluator : gameWithOverrides.Evaluator;
            returnedValue = variable.GetValue(this.OverrideEvaluator, time, defaultValue: defaultValue);
        }
        if (gameWithOverrides != null) {
            returnedValue = gameWithOverrides.ApplyBelvarenOverride(variableName, returnedValue);
        }
        this.evaluating = false;
        return returnedValue;
    }
    
    public bool GetBoolValue(string variableName, BelvarenTime time, TargetSmashGame gameWithOverrides = null) {
        return Mathf.RoundToInt((float)GetValue(variableName, time, gameWithOverrides)) != 0;
    }

    public static void SetDesignConsoleOverride(string variableName, double constantValue) {
        GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides[variableName] = constantValue;
    }

    public static bool HasDesignConsoleOverride(string variableName) {
        return GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.ContainsKey(variableName);
    }

    public static void RemoveDesignConsoleOverride(string variableName) {
        GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.Remove (variableName);
    }

    public BelvarenTime GetNextChangeTime(string variableName, BelvarenTime startTime) {
        BelvarenVariable variable = variables.Get<BelvarenVariable, string, BelvarenVariable>(variableName, null);
        if (variable == null) {
            return BelvarenTime.DistantFuture;
        }
        return variable.NextBeatChangeAfter(startTime);
    }
    #endregion

    public List<Dictionary<string, object>> GetEvent(string eventTypeName, BelvarenTime time) {
        BelvarenEvent belvaRenEvent = events.Get<BelvarenEvent, string, BelvarenEvent>(eventTypeName, null);
        if (belvaRenEvent == null) {
            return null;
        }
        return belvaRenEvent.GetEvents(time);
    }

    /// <summary>
    /// Transforms a version string into an integer we can easily compare. If there
    /// are more than three parts, they are ignored. This doesn't consider strings
    /// like 'beta', etc. It is meant for when we have a version like "1.2.3" and
    /// transforms it into 010203. The "in-between" numbers are all two digits, so that
    /// it stacks properly, but the largest number is allowed to be any size.
    /// </summary>
    /// <param name="versionString"></param>
    /// <returns></returns>
    private static int ParseAppVersionNumber(string versionString) {
        string[] parts = versionString.Split(new char[] { '.' });
        int number = 0;
        for (int i = 0; i < 3; ++i) {
            number *= 100;
            if (parts.Length > i) {
                number += int.Parse(parts[i]);
            }
        }
        return number;
    }

    /// <summary>
    /// Checks whether the referenced compatibility string allows this platform and our current version.
    /// </summary>
    private static bool CheckCompatibility(string compatibility) {
        // Platforms listed before the colon are excluded.
        int platformIndex = compatibility.IndexOf(':');
        for (int i = 0; i < platformIndex; ++i) {
            if (compatibility[i] == MyPlatform) {
                return false;
            }
        }
        
        int minVersionStart = platformIndex + 1;
        int lowerBound = compatibility.IndexOf('-');
        int upperBoundStart = lowerBound;
        if (lowerBound == -1) {
            lowerBound = compatibility.Length;
        } else {
            ++upperBoundStart;
        }
        if (lowerBound - minVersionStart > 0) {
            int minVersion;
            if (!int.TryParse(compatibility.Substring(minVersionStart, lowerBound - minVersionStart), out minVersion)) {
                return false;
            }
            if (myVersionNumber < minVersion) {
                return false;
            }
        }
        if (upperBoundStart > -1) {
            int maxVersion;
            if (!int.TryParse(compatibility.Substring(upperBoundStart, compatibility.Length - upperBoundStart), out maxVersion)) {
                return false;
            }
            if (myVersionNumber > maxVersion) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Takes a Dictionary (subtree of our belvaren plist) and all subdictionaries that are "compatibility-specific" (having a compatibility tag
    /// that does not match our current compatibility) and remove subdictionaries that are incompatible. Recurses through dictionaries and
    /// lists of containing dictionaries to check for other items that also have compatibility specifications.
    /// </summary>
    /// <returns><c>true</c>, if this dictionary is incompatible and should be removed, <c>false</c> otherwise.</returns>
    /// <param name="dictionary">Dictionary.</param>
    private bool RemoveIncompatibleDictionaries(Dictionary<string, object> dictionary) {
        string compatibility = dictionary.Get<string, string, object>("compatibility", null);
        if (compatibility != null && !CheckCompatibility(compatibility)) {
            return true;
        }
        List<string> removedKeys = null;
        foreach (KeyValuePair<string, object> entry in dictionary) {
            if (entry.Value is Dictionary<string, object>) {
                if (RemoveIncompatibleDictionaries(entry.Value as Dictionary<string, object>)) {
                    if (removedKeys == null) {
                        removedKeys = new List<string>() ;
                    }
                    removedKeys.Add(entry.Key);
                }
            } else if (entry.Value is List<object>) {
                RemoveIncompatibleDictionaries(entry.Value as List<object>);
            }
        }
        if (removedKeys != null) {
            foreach (string removed in removedKeys) {
                dictionary.Remove(removed);
            }
        }
        return false;
    }

    private void RemoveIncompatibleDictionaries(List<object> list) {
        int i = 0;
        while (i < list.Count) {
            object item = list[i];
            if (item is Dictionary<string, object>) {
                if (RemoveIncompatibleDictionaries(item as Dictionary<string, object>)) {
                    list.RemoveAt(i);
                    continue; // Jump back to the top of the loop.
                }
            } else if (item is List<object>) {
                RemoveIncompatibleDictionaries(item as List<object>);
            }
            ++i;
        }
    }

    /// <summary>
    /// For unit testing.
    /// </summary>
    public void LoadTestData(Dictionary<string, object> root) {
        Load(root);
    }

    private void Unload() {
        EvaluatorVariables evaluatorGlobals = EvaluatorVariables.Instance;
        foreach (string variableName in variables.Keys) {
            evaluatorGlobals.RemoveVariable(variableName);
        }
        InAppPurchases.Unload();
        Inventory.Unload();
        Store.Unload();
        PromoCodes.Unload();
    }

    private void LoadVariables() {
        EvaluatorVariables evaluatorGlobals = EvaluatorVariables.Instance;
        foreach (var item in variables) {
            evaluatorGlobals.SetVariable(item.Key, new EvaluatorVariable(item.Key, this, item.Value));
        }
    }

    /// <summary>
    /// Seasons and related data things
    /// </summary>
    private static double GetSeason() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Season + 1;
        }
        return TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.SeasonNumber + 1;
    }

    private static double GetSeries() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Series + 1;
        }
        return TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.SeriesNumber + 1;
    }
    
    private static double GetGame() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Game + 1;
        }
        return TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.CurrentSeries.Wins + TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.CurrentSeries.Losses + 1;
    }

    private static double GetPeriod() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Period + 1;
        }
        return 1;
    }

    private static double GetShot() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Shot + 1;
        }
        return 1;
    }
    
    private static double GetLevel() {
        if (instance != null && instance.evaluating) {
            return instance.evaluationTime.Level;
        }
        return ExperienceManager.LevelForExperience((int)TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.Experience);
    }

    private static void DisplayErrorMessageUntilBelvarenLoads() {
        if (instance != null) {
            // Either there was a file on the device, or a sauron load succeeded.
            return;
        }
        MessageQueue.SystemMessages.QueueMessage(
            new DialogMessage("Critical error. Connect to the internet and try again.", "No Game Data", "OK", null, null),
            delegate(MessageQueue.MessageResult result) {
                DisplayErrorMessageUntilBelvarenLoads();
            });
    }

    #region Individual classes
    /// <summary>
    /// A Beat is a part of a BelvarenVariable. A Beat defines a formula and the
    /// time during which the formula is valid to use for calculating the value of
    /// the variable. It may not have an end time, in which case the formula is valid
    /// indefinitely.
    /// </summary>
    class Beat
    {
        public readonly BeatTime Start;
        public readonly BeatTime End;
        // And other internal stuff
        private int length;
        private string rpnExpression;
        private double constantValue;
        
        public Beat(Dictionary<string, object> dict, Evaluator evaluator) {
            // First, construct the times
            Start = BeatTime.Create(dict);
            if (Start == null) {
                throw new ArgumentException("Beat does not have a start");
            }
            string valueString = dict.Get<string, string, object>("value", "0");
            rpnExpression = Evaluator.ConvertInfixToRPN(valueString);
            double constantValue;
            bool isConstant;
            bool valid = evaluator.Validate(rpnExpression, out constantValue, out isConstant);
            if (!valid) {
                Debug.Log("\"" + valueString + "\" is not a valid expression.");
                rpnExpression = null;
                this.constantValue = 0;
            } else if (isConstant) {
                // Don't bother evaluating constants, they don't vary between times
                // anyway.
                rpnExpression = null;
                this.constantValue = constantValue;
            }
            var end = dict.Get<object, string, object>("end", null);
            if (end != null) {
                End = Start.Create(end);
                length = Start.Difference(End);
            }
        }

        public bool Active(BelvarenTime time) {
            return Start.Compare(time) <= 0 && (End == null || End.Compare(time) > 0);
        }

        public bool Started(BelvarenTime time) {
            return Start.Compare(time) <= 0;
        }
        
        public bool Expired(BelvarenTime time) {
            return End != null && End.Compare(time) > 0;
        }

        /// <summary>
        /// Returns true if this beat will be valid for a longer length of
        /// time than another beat as well as if this beat is the "newest"
        /// belvaren for a single time. Keep in mind different beats may
        /// override this if this beat becomes invalid at some point.
        /// </summary>
        public bool EndsAfter(Beat other) {
            if (End == null) {
                return true;
            }
            if (other.End == null) {
                return false;
            }
            return other.End.Compare(End) < 0;
        }

        // Public interface
        public bool Expires {
            get {return End != null;}
        }

        public double GetValue(Evaluator evaluator, EvaluatorVariables context, BelvarenTime time) {
            if (rpnExpression == null) {
                return constantValue;
            }
            double progress;
            if (length > 0) {
                progress = (double)Start.Difference(time) / (double)length;
            } else {
                progress = Start.Difference(time);
            }
            context.SetVariable("progress", progress);
            double result;
            bool resultIsConstant;
            if (evaluator.Evaluate(rpnExpression, out result, out resultIsConstant, context)) {
                return result;
            }
            return 0;
        }

        public double GetFinalValue(Evaluator evaluator, EvaluatorVariables context) {
            if (rpnExpression == null) {
                return constantValue;
            }
            double progress;
            if (length > 0) {
                progress = 1;
            } else {
                progress = 0;
            }
            context.SetVariable("progress", progress);
            double result;
            bool resultIsConstant;
            if (evaluator.Evaluate(rpnExpression, out result, out resultIsConstant, context)) {
                return result;
            }
            return 0;
        }
        
        public Type TimingType {
            get {
                return Start.GetType();
            }
        }
    }

    /// <summary>
    /// A BeatTime identifies a time in either a season or level-based system.
    /// It can be asked to compute the difference between this instance and another
    /// to compute the length of a beat.
    /// </summary>
    private abstract class BeatTime {
        /// <summary>
        /// Compare to another time. Unable to represent universally, so integer.
        /// Returns value equivalent to C's qsort.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public abstract int Compare(BelvarenTime time);
        public abstract int Compare(BeatTime time);

        /// <summary>
        /// Finds out how many increments this beat time is away from another time.
        /// This is only used for computing belvaren values on timed transitions.
        /// </summary>
        /// <param name="next"></param>
        /// <returns></returns>
        public abstract int Difference(BelvarenTime next);
        public virtual int Difference(BeatTime next) {
            return Difference(next.ToCurrentTime());
        }

        public static float InverseLerp(BeatTime from, BeatTime to, BelvarenTime value) {
            int total = from.Difference(to);
            int progress = from.Difference(value);
            if (total == 0) {
                if (progress > 0) {
                    return 1;
                }
                return 0;
            }
            if (progress > total) {
                return 1;
            }
            return ((float) progress) / ((float) total);
        }

        public static BeatTime Create(Dictionary<string, object> dict) {
            // Note that seasons take precedence over levels. Only one should be provided in the belvaren.
            string seasonSpecification = dict.Get<string, string, object>("season");
            if (seasonSpecification != null) {
                return new BeatTimeSeason(seasonSpecification);
            }
            int levelNum;
            if (dict.TryGetValue("level", out levelNum)) {
                return new BeatTimeLevel(levelNum);
            }
            return null;
        }

        public abstract BelvarenTime ToCurrentTime();
        public abstract BelvarenTime NextBelvarenTime { get; }
        public abstract BeatTime Create(object obj);
    }

    /// <summary>
    /// A beat time in a specific level. All that matters is the value of the
    /// level.
    /// </summary>
    private class BeatTimeLevel : BeatTime {
        private int level;
        public BeatTimeLevel(int levelNumber) {
            level = levelNumber;
        }

        public override BelvarenTime NextBelvarenTime {
            get {
                return new BelvarenTime(0, 0, 0, 0, 0, level + 1);
            }
        }

        public override int Compare(BelvarenTime time) {
            return level - time.Level;
        }

        public override int Compare(BeatTime time) {
            var lTime = time as BeatTimeLevel;
            return level - lTime.level;
        }

        public override int Difference(BelvarenTime next) {
            return next.Level - level;
        }

        public override BelvarenTime ToCurrentTime() {
            return new BelvarenTime(0, 0, 0, 0, 0, level);
        }

        public override BeatTime Create(object obj) {
            return new BeatTimeLevel((int)Convert.ChangeType(obj, typeof(int)));
        }
    }

    /// <summary>
    /// A beat time in terms of seasons. A season, then a series, then a game, then
    /// a period, and lastly a shot are the things that matter.
    /// </summary>
    private class BeatTimeSeason : BeatTime {
        private enum Resolution {
            Universal,
            Season,
            Series,
            Game,
            Period,
            Shot,
        }
        
        private int season, series, game, period, shot;
        private Resolution resolution;
        
        public BeatTimeSeason(string specification) {
            resolution = Resolution.Universal;
            if (!string.IsNullOrEmpty(specification)) {
                string[] parts = specification.Split(new char[] { '-' });
                if (parts.Length >= 1) {
                    if (!int.TryParse(parts[0], out season)) {
                        throw new ArgumentException("season spec string \"" + specification + "\" is malformed");
                    }
                    --season; // Belvarens are indexed by 1, while the BelvarenTime is indexed from 0.
                    resolution = Resolution.Season;
                    if (parts.Length >= 2) {
                        if (!int.TryParse(parts[1], out series)) {
                            throw new ArgumentException("season spec string \"" + specification + "\" is malformed");
                        }
                        --series; // Parallels the season rationalization
                        resolution = Resolution.Series;
                        if (parts.Length >= 3) {
                            if (!int.TryParse(parts[2], out game)) {
                                throw new ArgumentException("season spec string \"" + specification + "\" is malformed");
                            }
                            --game; // Parallels the season rationalization
                            resolution = Resolution.Game;
                            if (parts.Length >= 4) {
                                if (!int.TryParse(parts[3], out period)) {
                                    throw new ArgumentException("season spec string \"" + specification + "\" is malformed");
                                }
                                --period; // Parallels the season rationalization
                                resolution = Resolution.Period;
                                if (parts.Length >= 5) {
                                    if (!int.TryParse(parts[4], out shot)) {
                                        throw new ArgumentException("season spec string \"" + specification + "\" is malformed");
                                    }
                                    --shot; // Parallels the season rationalization
                                    resolution = Resolution.Shot;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Only checks to the last-set value. When season-independent, this prevents
        // an isolated change in the season from yielding no result. 
        public override int Compare(BelvarenTime time) {
            int difference = 0;
            if (resolution >= Resolution.Season) {
                difference = season - time.Season;
                if (difference == 0 && resolution >= Resolution.Series) {
                    difference = series - time.Series;
                    if (difference == 0 && resolution >= Resolution.Game) {
                        difference = game - time.Game;
                        if (difference == 0 && resolution >= Resolution.Period) {
                            difference = period - time.Period;
                            if (difference == 0 && resolution >= Resolution.Shot) {
                                difference = shot - time.Shot;
                            }
                        }
                    }
                }
            }
            return difference;
        }

        public override int Compare(BeatTime time) {
            BeatTimeSeason other = (BeatTimeSeason)time;
            int difference = season - other.season;
            if (difference == 0) {
                difference = series - other.series;
                if (difference == 0) {
                    difference = game - other.game;
                    if (difference == 0) {
                        difference = period - other.period;
                        if (difference == 0) {
                            difference = shot - other.shot;
                        }
                    }
                }
            }
            return difference;
        }
        
        public override int Difference(BelvarenTime time) {
            if (resolution == Resolution.Shot) {
                if (time.Season != season || time.Series != series || time.Game != game || time.Period != period) {
                    return 1;
                }
                return time.Shot - shot;
            }
            if (resolution == Resolution.Period || resolution == Resolution.Game) {
                int games;
                if (season != time.Season || series != time.Series) {
                    games = SeasonManager.CountGames(season, series, time.Season, time.Series);
                    games += Mathf.Max(SeasonManager.SeriesLengthForSeriesIndex(series) - game, 0);
                    games += time.Game;
                } else {
                    games = time.Game - game;
                }
                if (resolution == Resolution.Game){
                    return games ;
                }
                games = Mathf.Max(0, games - 1); // Current game may not be included, so an extra game always exists.
                int total = games * 3;
                if (total == 0 && game == time.Game) {
                    // This is the exact same game.
                    total = time.Period - period;
                } else {
                    total += 3 - period;
                    total += time.Period;
                }
                return total;
            }
            if (resolution == Resolution.Series) {
                if (season == time.Season) {
                    return time.Series - series;
                }
                
                int seasons = Season.TotalLength - series;
                seasons += (time.Season - season - 1) * Season.TotalLength; // Should probably factor this out to a "series per season" or method.
                seasons += time.Series;
                return seasons;
            }
            if (resolution == Resolution.Season) {
                return time.Season - season;
            }
            return 0;
        }

        public override BelvarenTime ToCurrentTime() {
            return new BelvarenTime(season, series, game, period, shot, 0);
        }

        public override BelvarenTime NextBelvarenTime {
            get {
                return new BelvarenTime(season + (resolution == Resolution.Season ? 1 : 0), series + (resolution == Resolution.Series ? 1 : 0), game + (resolution == Resolution.Game ? 1 : 0), period + (resolution == Resolution.Period ? 1 : 0), shot + (resolution == Resolution.Shot ? 1 : 0), 0);
            }
        }

        public override BeatTime Create(object obj) {
            return new BeatTimeSeason(obj as string);
        }
    }

    /// <summary>
    /// This is the class that interfaces Evaluator with the Belvaren values.
    /// It simply calls up to Belvaren to compute the current value.
    /// </summary>
    private class EvaluatorVariable : VariableValue {
        // We need a reference on Belvaren to know the evaluation time,
        // so we need to be a proper class instead of a delegate.
        private Belvaren Belvaren;
        private BelvarenVariable Variable;
        private string VariableName;
        public EvaluatorVariable(string variableName, Belvaren belvaren, BelvarenVariable variable) {
            VariableName = variableName;
            this.Belvaren = belvaren;
            this.Variable = variable;
        }

        public double DefaultValue { get; set; }

        /// <summary>
        /// Returns the value at the time the belvaren is currently evaluating with.
        /// If the belvaren is not currently evaluating, the time is taken from the
        /// current save game.
        /// </summary>
        public override double CurrentValue {
            get {
                double overriddenValue;
                if (GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.TryGetValue(VariableName, out overriddenValue)) {
                    return overriddenValue;
                }
                if (Variable == null) {
                    return DefaultValue;
                }
                if (Belvaren.evaluating) {
                    return Variable.GetValue(this.Belvaren.OverrideEvaluator, Belvaren.evaluationTime, DefaultValue);
                }
                BelvarenTime evalTime = new BelvarenTime(TelratraSaveManager.Instance.CurrentSaveGame, 0, 0);
                return Variable.GetValue(this.Belvaren.OverrideEvaluator, evalTime, DefaultValue);
            }
        }
    }

    /// <summary>
    /// This is a singular instance of an event that changes over time
    /// and is controlled by another object.
    /// </summary>
    private class BelvarenEvent {
        private List<EventBeat> beats = new List<EventBeat>();

        public List<Dictionary<string, object>> GetEvents(BelvarenTime newTime) {
            List<Dictionary<string, object>> activeEvents = null;
            foreach (EventBeat beat in beats) {
                if (beat.EventTime.Compare(newTime) == 0) {
                    if (activeEvents == null) {
                        activeEvents = new List<Dictionary<string, object>>();
                    }
                    activeEvents.Add(beat.EventArguments);
                }
            }
            return activeEvents;
        }

        public void AddBeat(EventBeat beat) {
            beats.Add(beat);
        }
    }
    /// <summary>
    /// Within the Belvaren, there may be many Values. These are calculated based
    /// (in-part) on the season time. Each time has many beats, each of which
    /// represents a change in the value depending on time.
    /// </summary>
    private class BelvarenVariable {
        private List<Beat> beats = new List<Beat>();
        private EvaluatorVariables context = new EvaluatorVariables();

        public double GetValue(Evaluator evaluator, BelvarenTime newTime, double defaultValue) {
            // First, look for any active beats.
            Beat current = null;
            foreach (Beat beat in beats) {
                if (beat.Active(newTime)) {
                    current = beat;
                }
            }
            if (current != null) {
                return current.GetValue(evaluator, context, newTime);
            }

            // Nope. Now we can start cycling.
            if (!beats[0].Started(newTime)) {
                return defaultValue;
            }
            
            Beat last = beats[0];
            foreach (Beat beat in beats) {
                if (beat.EndsAfter(last)) {
                    last = beat;
                }
            }
            return last.GetFinalValue(evaluator, context);
        }

        public BelvarenTime NextBeatChangeAfter(BelvarenTime startTime) {
            Beat lastStarted = null;
            foreach (Beat beat in beats) {
                if (beat.Started(startTime)) {
                    lastStarted = beat;
                    continue;
                }
                // If we're in an active beat, or the last active beat expires before this one starts
                // (so we're not active now, either)...
                if (lastStarted != null && lastStarted.Active(startTime) && lastStarted.Expires && lastStarted.End.Compare(beat.Start) < 0) {
                    return lastStarted.End.NextBelvarenTime;
                }
                // Just find the beat change time
                return beat.Start.ToCurrentTime();
            }
            return BelvarenTime.DistantFuture;
        }

        public void AddBeat(Beat beat) {
            if (beats.Count == 0 || beat.TimingType == beats[0].TimingType) {
                beats.Add(beat);
            } else {
                throw new ArgumentException("Added a beat of a different timing type to an existing variable.");
            }
        }

        public bool HasBeats {
            get {return beats.Count > 0;}
        }
    }

    /// <summary>
    /// A EventBeat is a component in a BelvarenEvent. An EventBeat defines a
    /// time at which to provide a set of arguments to whoever calls the event
    /// </summary>
    class EventBeat
    {
        public BeatTime EventTime;
        public Dictionary<string, object> EventArguments;

        public EventBeat(Dictionary<string, object> dict) {
            // First, construct the times
            EventTime = BeatTime.Create(dict);
            if (EventTime == null) {
                throw new ArgumentException("No time in this EventBeat");
            }
            EventArguments = dict.Get<Dictionary<string, object>, string, object>("data", null);
        }
    }
    #endregion
}
