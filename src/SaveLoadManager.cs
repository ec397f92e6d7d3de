/*
 * Stores progress under Application.persistentDataPath. SAVES holds drawing history files and the
 * name lists for started and finished maps, SCREENSHOTS holds JPG previews named by map, and SHARE
 * is only created and exposed as a path. History is written as one text line per Vector3 or
 * ColoredPixels entry and parsed back by LoadHistoryFromFile. LoadScreenshot only queues a
 * coroutine; LoadScreenshotsOneByOne must be running to work through that queue one load at a
 * time, and ResetQueue drops the loads still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Used as a second class. It's instantiated as a component or be accessed via static field on every scene where you got the UI
/// Its main purpose is to load and store history in save file based on fileName
/// It's as simple as calling LoadHistoryFromFile(fileName) or SaveHistoryToFile(fileName, list of positions). It easly handles Vector3 or ColoredPixels
/// </summary>
public class SaveLoadManager : MonoBehaviour
{
    private static SaveLoadManager _instance;
    public static SaveLoadManager Instance
    {
        get
        {
            // Unity's null check also treats a destroyed manager as missing, so a fresh one is
            // found or created.
            if (_instance == null)
            {
                _instance = FindObjectOfType<SaveLoadManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("SaveLoadManager");
                    _instance = go.AddComponent<SaveLoadManager>();
                    // The created object survives scene loads, so later lookups reuse it instead
                    // of creating another.
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Used in screenshot file names and in the folder scan; SaveScreenshot writes JPG bytes to
    /// match it.
    /// </summary>
    public const string EXTENSION = ".jpg";

    private const string HISTORY_PATH = "/SAVES/";
    private const string SCREENSHOT_PATH = "/SCREENSHOTS/";

    private const string SHARE_PATH = "/SHARE/";

    private const string STARTED_MAPS_FILE_NAME = "StartedMaps";
    private const string FINISHED_MAPS_FILE_NAME = "FinishedMaps";

    private static List<IEnumerator> downloadQueue;

    private static int width = 512;
    private static int height = 512;


    public static string SharePath => Application.persistentDataPath + SHARE_PATH;

    public void Awake()
    {
        // Creates the folders before RegisterMapChange runs, since that method writes its list
        // file without preparing them.
        PrepareSavesDirectory();
    }

    public static void RegisterMapStarted(string mapName)
    {
        RegisterMapChange(mapName, STARTED_MAPS_FILE_NAME);
    }

    public static void RegisterMapFinished(string mapName)
    {
        RegisterMapChange(mapName, FINISHED_MAPS_FILE_NAME);
    }

    public static void UnregisterMapStarted(string mapName)
    {
        UnregisterMapChange(mapName, STARTED_MAPS_FILE_NAME);
    }

    public static void UnregisterMapFinished(string mapName)
    {
        UnregisterMapChange(mapName, FINISHED_MAPS_FILE_NAME);
    }

    public static List<string> GetAllStartedMaps()
    {
        return GetAllMaps(STARTED_MAPS_FILE_NAME);
    }

    public static List<string> GetAllFinishedMaps()
    {
        return GetAllMaps(FINISHED_MAPS_FILE_NAME);
    }

    /// <summary>
    /// Takes started maps from the screenshot files on disk instead of the StartedMaps list,
    /// stripping the folder and extension from each path.
    /// </summary>
    public static List<string> GetAllStartedMapsBasedOnFolder()
    {
        PrepareSavesDirectory();
        string path = Application.persistentDataPath + SCREENSHOT_PATH;
        string[] files = Directory.GetFiles(path, "*" + EXTENSION);

        for (int i = 0; i < files.Length; i++) files[i] = Path.GetFileNameWithoutExtension(files[i]);

        return files.ToList();
    }

    /// <summary>
    /// Started names come first, so a name in both lists appears twice.
    /// </summary>
    public static List<string> GetStartedAndFinishedMaps()
    {
        //CONVERTING TO LIST
        return GetAllStartedMaps().Concat(GetAllFinishedMaps()).ToList();
    }

    private static void RegisterMapChange(string mapName, string mapType)
    {
        string path = Application.persistentDataPath + HISTORY_PATH + mapType;

        if (!File.Exists(path))
        {
            StreamWriter file = File.CreateText(path);
            file.Write(mapName + '\n');
            file.Flush();
            file.Close();
            file.Dispose();
        }
        else
        {
            List<string> mapsList = GetAllMaps(mapType);
            // Names are never added twice, so each list holds a name at most once.
            if (mapsList.Contains(mapName)) return;

            // The trailing newline keeps the file ending in a line break after SaveMapStatus joins
            // the list; GetAllMaps drops the empty piece it leaves when reading.
            mapsList.Add(mapName + '\n');
            SaveMapStatus(ref mapsList, mapType);
        }
    }

    private static void UnregisterMapChange(string mapName, string mapType)
    {
        string path = Application.persistentDataPath + HISTORY_PATH + mapType;

        if (File.Exists(path))
        {
            List<string> mapsList = GetAllMaps(mapType);
            if (!mapsList.Contains(mapName)) return;

            // Remove drops only the first match, which is the only one when names were added
            // through RegisterMapChange.
            mapsList.Remove(mapName);
            SaveMapStatus(ref mapsList, mapType);
        }
    }

    private static List<string> GetAllMaps(string statusType)
    {
        PrepareSavesDirectory();
        string path = Application.persistentDataPath + HISTORY_PATH + statusType;

        if (!File.Exists(path))
        {
            return new List<string>();
        }

        string allText = File.ReadAllText(path);
        // RemoveEmptyEntries discards blank pieces, so an empty file and a missing one both give
        // an empty list.
        List<string> mapNames = allText.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        return mapNames;
    }

    /// <summary>
    /// Joins the names with newlines and writes them to a Temp file that then replaces the list. A
    /// write that fails before the swap leaves the previous list untouched.
    /// </summary>
    private static void SaveMapStatus(ref List<string> mapsList, string mapType)
    {
        string path = Application.persistentDataPath + HISTORY_PATH + mapType;

        string result = string.Join("\n", mapsList.ToArray());


        string tempPath = path + "Temp";
        StreamWriter file = File.CreateText(tempPath);
        file.Write(result);
        file.Flush();
        file.Close();
        file.Dispose();

        if (File.Exists(path))
            File.Delete(path);

        File.Move(tempPath, path);
    }

    public static bool HistoryFileExist(string fileName)
    {
        PrepareSavesDirectory();

        bool isFileExist = File.Exists(Application.persistentDataPath + HISTORY_PATH + fileName);
        if (!isFileExist) return false;

        // A zero-length file counts as absent; SaveHistoryToFile produces one for null or empty
        // data.
        bool isFileNotEmpty = new FileInfo(Application.persistentDataPath + HISTORY_PATH + fileName).Length != 0;
        return isFileExist && isFileNotEmpty;
    }

    public static void SaveHistoryToFile<T>(string fileName, T data)
    {
        string path = Application.persistentDataPath + HISTORY_PATH + fileName;
        PrepareSavesDirectory();

        // Null data deletes the file, but execution continues: ConvertInputData returns no lines,
        // so an empty file is written, and loading it gives no history.
        if (data == null)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        // Only List<Vector3> and List<ColoredPixels> produce lines; any other T results in an
        // empty file.
        List<string> lines = ConvertInputData(data);

        string result = string.Join("\n", lines.ToArray());


        string tempPath = path + "Temp";
        StreamWriter file = File.CreateText(tempPath);
        file.Write(result);
        file.Flush();
        file.Close();
        file.Dispose();

        if (File.Exists(path))
            File.Delete(path);

        File.Move(tempPath, path);
    }


    private static List<string> ConvertInputData<T>(T data)
    {
        List<string> lines = new List<string>();

        if ((object)data is List<Vector3>)
        {
            List<Vector3> items = (List<Vector3>)(object)data;
            for (int i = 0; i < items.Count; i++)
            {
                // Invariant culture keeps '.' as the decimal point, so (1.5, 2, -3) becomes "1.5,
                // 2, -3", which ConvertHistoryFile3D parses with the same culture.
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", items[i].x, items[i].y, items[i].z));
            }
        }
        else if ((object)data is List<ColoredPixels>)
        {
            List<ColoredPixels> items = (List<ColoredPixels>)(object)data;
            for (int i = 0; i < items.Count; i++)
            {
                // The format is x,y,#RRGGBBAA,bool. A pixel at (3,4) in opaque red with
                // isGoodColor true becomes "3,4,#FF0000FF,True".
                lines.Add($"{items[i].position.x},{items[i].position.y},#{ColorUtility.ToHtmlStringRGBA(items[i].color)},{items[i].isGoodColor}");
            }

        }
        return lines;
    }

    public static List<T> LoadHistoryFromFile<T>(string fileName)
    {
        PrepareSavesDirectory();

        string path = Application.persistentDataPath + HISTORY_PATH + fileName;

        if (!HistoryFileExist(fileName)) return new List<T>();

        string allText = File.ReadAllText(path);
        // Split keeps every piece, and the joined format has no trailing newline, so each piece is
        // one record.
        string[] positionsStr = allText.Split('\n');
        Debug.LogWarning("Loading file from: " + fileName);

        // T is matched by exact type, and the double cast through object turns the concrete list
        // back into List<T>.
        if (typeof(T) == typeof(Vector3))
        {
            List<Vector3> positions = ConvertHistoryFile3D(positionsStr);
            Debug.LogFormat("[Load success]: Loaded {0} entries from {1}", positions.Count, path);
            return (List<T>)(object)positions;
        }
        else if (typeof(T) == typeof(ColoredPixels))
        {
            List<ColoredPixels> positions = ConvertHistoryFile2D(positionsStr);
            Debug.LogFormat("[Load success]: Loaded {0} entries from {1}", positions.Count, path);
            return (List<T>)(object)positions;
        }


        // Any other element type returns an empty list even though the file exists.
        return new List<T>();
    }

    private static List<Vector3> ConvertHistoryFile3D(string[] positions)
    {
        List<Vector3> newPositions = new List<Vector3>();


        for (int i = 0; i < positions.Length; i++)
        {
            string[] encodedCoords = positions[i].Split(',');

            // float.Parse accepts leading whitespace, so the space written after each comma is
            // allowed.
            float x = float.Parse(encodedCoords[0], CultureInfo.InvariantCulture);
            float y = float.Parse(encodedCoords[1], CultureInfo.InvariantCulture);
            float z = float.Parse(encodedCoords[2], CultureInfo.InvariantCulture);

            newPositions.Add(new Vector3(x, y, z));
        }

        return newPositions;
    }

    private static List<ColoredPixels> ConvertHistoryFile2D(string[] positions)
    {
        List<ColoredPixels> newPositions = new List<ColoredPixels>();

        for (int i = 0; i < positions.Length; i++)
        {
            // Each line must contain four fields; a line with fewer throws
            // IndexOutOfRangeException at the indexing below.
            string[] encodedCoords = positions[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            int x = int.Parse(encodedCoords[0]);
            int y = int.Parse(encodedCoords[1]);
            ColorUtility.TryParseHtmlString(encodedCoords[2], out Color color);
            // bool.Parse ignores case and reads the "True" or "False" written by ConvertInputData.
            bool isGoodColor = bool.Parse(encodedCoords[3]);


            newPositions.Add(new ColoredPixels(new Vector2Int(x, y), color, isGoodColor));
        }

        return newPositions;
    }

    public static void ClearHistoryFromFile(string fileName)
    {
        PrepareSavesDirectory();

        string path = Application.persistentDataPath + HISTORY_PATH + fileName;
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log("History cleared successfully!");
        }
        else
        {
            Debug.Log("History isnt saved for" + path);
        }
    }


    public static void SaveScreenshot(string fileName, Texture2D texture)
    {
        PrepareSavesDirectory();
        string path = Application.persistentDataPath + SCREENSHOT_PATH + fileName + EXTENSION;


        // 100 is the top of EncodeToJPG's 1-to-100 quality scale, and WriteAllBytes replaces any
        // earlier screenshot with the same name.
        byte[] bytes = texture.EncodeToJPG(100);

        File.WriteAllBytes(path, bytes);
    }

    public static void LoadScreenshot(string fileName, Action<Texture2D> OnTextureLoaded)
    {
        // This changes a global Unity setting for the whole app, not just this request.
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        PrepareSavesDirectory();
        string path = Application.persistentDataPath + SCREENSHOT_PATH + fileName + EXTENSION;

        if (!File.Exists(path))
        {
            // A missing file calls the callback with null right away, before this method returns.
            OnTextureLoaded(null);
            return;
        }

        //Reset queue after exiting scene to don't stuck er it (like when we load 20 screenshots and then click back button
        //it will stuck nearly 10s after back button click

        IEnumerator action = BetterLoadScreenshot(path, OnTextureLoaded);
        if (downloadQueue == null)
        {
            downloadQueue = new List<IEnumerator>();
        }

        // Nothing loads yet; the load starts only when LoadScreenshotsOneByOne reaches this entry.
        downloadQueue.Add(action);

    }

    /// <summary>
    /// We call ResetQueue whenever we change the scene to stop loading all the screenshots that we wont need
    /// </summary>
    public static void ResetQueue()
    {
        if (downloadQueue == null) return;

        foreach (IEnumerator download in downloadQueue)
        {
            UI.Instance.StopCoroutine(download);
        }

        downloadQueue.Clear();
    }


    // ReSharper disable Unity.PerformanceAnalysis
    private static IEnumerator BetterLoadScreenshot(string path, Action<Texture2D> OnTextureLoaded)
    {
        WWW www = new WWW("file://" + path);

        // Yielding the WWW pauses the coroutine until the file read finishes.
        yield return www;

        // The texture is read before Dispose releases the request.
        OnTextureLoaded(www.texture);
        www.Dispose();
    }

    public static IEnumerator LoadScreenshotsOneByOne()
    {
        while (true)
        {
            // Waits one frame on each pass, so an empty queue is checked once per frame.
            yield return null;
            if (downloadQueue == null || downloadQueue.Count <= 0) continue;
            IEnumerator currentDownload = downloadQueue[0];

            // Yielding the nested enumerator makes Unity run that load to completion before moving
            // on, so loads never overlap.
            yield return currentDownload;

            // Removes by reference; if ResetQueue has cleared the list in the meantime, nothing is
            // removed.
            downloadQueue.Remove(currentDownload);
        }
    }

    public static bool HasScreenshot(string fileName)
    {
        PrepareSavesDirectory();

        bool isFileExist = File.Exists(Application.persistentDataPath + SCREENSHOT_PATH + fileName + EXTENSION);
        if (!isFileExist) return false;

        bool isFileNotEmpty = new FileInfo(Application.persistentDataPath + SCREENSHOT_PATH + fileName + EXTENSION).Length != 0;
        return isFileExist && isFileNotEmpty;
    }

    public static string GetScreenshotDirectoryForSpecifiedMap(string mapName)
    {
        // Returns the full path of the map's screenshot file, not a folder, and creates nothing.
        return Application.persistentDataPath + SCREENSHOT_PATH + mapName + EXTENSION;
    }


    /// <summary>
    /// Creates SAVES, SCREENSHOTS and SHARE when they are missing; most public entry points call
    /// this first, so callers need no setup.
    /// </summary>
    private static void PrepareSavesDirectory()
    {
        bool saveExist = Directory.Exists(Application.persistentDataPath + HISTORY_PATH);
        if (!saveExist)
            Directory.CreateDirectory(Application.persistentDataPath + HISTORY_PATH);

        bool screenshotsExist = Directory.Exists(Application.persistentDataPath + SCREENSHOT_PATH);
        if (!screenshotsExist)
            Directory.CreateDirectory(Application.persistentDataPath + SCREENSHOT_PATH);

        bool shareExist = Directory.Exists(Application.persistentDataPath + SHARE_PATH);
        if (!shareExist)
            Directory.CreateDirectory(Application.persistentDataPath + SHARE_PATH);
    }
}
