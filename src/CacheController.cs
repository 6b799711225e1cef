/*
 * Keeps downloaded product bytes as files in a Cache folder under the persistent data path, with
 * files named after the last segment of their URL. Each save appends the file name to a
 * '#'-terminated text list called cacheList, in save order. After every save, the oldest listed
 * files are deleted until the folder fits the size limit. A second list, productCacheList, records
 * product names on its own. Loading reads a file back into AssetController.Instance.loadedBytes
 * under its URL, so callers fetch the data from that dictionary rather than from a return value.
 */
using System;
using System.IO;
using UnityEngine;

public class CacheController : MonoBehaviour
{
    private static CacheController instance;
    public static CacheController Instance
    {
        get
        {
            return instance;
        }
    }

    public string cachePath;
    private bool bytesLoaded;
    private long maxCacheSize;

    void Awake()
    {
        if (CacheController.Instance!=null)
        {
            Debug.Log("CacheController found, destroying duplicate.");
            Destroy(this);
            return;
        }

        // The limit is 900,000,000 bytes in offline mode and 200,000,000 otherwise.
        // AppController.Instance must already exist when this Awake runs, or this line throws.
        if (AppController.Instance.useOfflineMode)
            maxCacheSize = 900000000L;
        else
            maxCacheSize = 200000000L;

        cachePath = Application.persistentDataPath+@"/Cache/";
        instance = this;
        // The folder must exist before CheckSizeUsed, because Directory.GetFiles throws on a
        // missing directory. CreateDirectory leaves an existing folder untouched.
        Directory.CreateDirectory(cachePath);
        Debug.Log(BytesToString(CheckSizeUsed()) + " used in cache.");
    }

    void Start()
    {
        // A missing cacheList wipes every file. CheckForCacheSize can only evict names that appear
        // in that list, so unlisted files would otherwise never be removed. The wipe also deletes
        // productCacheList, because it sits in the same folder.
        if (PlayerPrefs.GetInt("cacheClear",0) == 1 || !File.Exists(cachePath + @"cacheList"))
            ClearCache();
    }

    /// <summary>
    /// The list ends with '#', so Split yields an empty last element. An empty name therefore
    /// matches whenever the list is non-empty.
    /// </summary>
    public bool ProductIsCachedByName(string name)
    {
        string[] cachedProducts = GetProductCacheList().Split('#');

        for (int i = 0; i < cachedProducts.Length; i++)
        {
            if (cachedProducts[i] == name)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Names are appended without a duplicate check, so saving the same name twice lists it twice.
    /// </summary>
    public void SaveProductCachedByName(string name)
    {
        string cacheList = GetProductCacheList() + name + "#";

        if (File.Exists(cachePath + @"productCacheList"))
            File.Delete(cachePath + @"productCacheList");

        File.WriteAllText(cachePath + @"productCacheList", cacheList);
    }

    /// <summary>
    /// Only files directly in the cache folder are deleted. Only DirectoryNotFoundException is
    /// caught, so any other deletion error propagates to the caller.
    /// </summary>
    private void ClearCache()
    {
        string[] cachedFiles = Directory.GetFiles(cachePath);

        foreach (string fileName in cachedFiles)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Debug.Log(dnfe.ToString());
            }
        }
    }

    /// <summary>
    /// Size is found by reading each file fully into memory. This runs again after every cached
    /// save through CheckForCacheSize.
    /// </summary>
    private long CheckSizeUsed()
    {
        long sizeFound = 0;

        string[] cachedFiles = Directory.GetFiles(cachePath);

        foreach (string fileName in cachedFiles)
        {
            byte[] data = File.ReadAllBytes(fileName);
            sizeFound = sizeFound + data.Length;
        }

        return sizeFound;
    }

    /// <summary>
    /// The unit index is floor(log base 1024). For example, 1536 gives log 1.06, so place 1 and
    /// 1536/1024 = 1.5, which prints "1.5KB". The sign of a negative input is restored on the
    /// result.
    /// </summary>
    static String BytesToString(long byteCount)
    {
        String[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
        if (byteCount == 0)
            return "0" + suf[0];
        long bytes = Math.Abs(byteCount);
        int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
        double num = Math.Round(bytes / Math.Pow(1024, place), 1);
        return (Math.Sign(byteCount) * num).ToString() + suf[place];
    }

    /// <summary>
    /// Both names are checked because SaveBytesToDisk can store a file with or without its
    /// extension.
    /// </summary>
    public bool ProductIsCached(string productURL)
    {
        if (productURL == string.Empty || productURL == null)
            return false;

        if (File.Exists(cachePath + URLToName(productURL, true)))
            return true;

        if (File.Exists(cachePath + URLToName(productURL)))
            return true;

        return false;
    }

    /// <summary>
    /// This looks only for the extension-less name, so a file saved with keepFileExtension set is
    /// not found here and an error is logged.
    /// </summary>
    public void LoadBytesFromDisk(string fileURL)
    {
        LoadBytesFrom(cachePath + URLToName(fileURL), fileURL);
    }

    /// <summary>
    /// The saveToStreamingAssets option writes under Application.temporaryCachePath instead of the
    /// cache folder.
    /// </summary>
    public void SaveBytesToDisk(byte[] bytes, string productURL, bool keepFileExtension = false, bool saveToStreamingAssets = false)
    {
        string fullPath = cachePath + URLToName(productURL,keepFileExtension);

        if (saveToStreamingAssets)
            fullPath = Application.temporaryCachePath + "/" + URLToName(productURL, keepFileExtension);

        using (FileStream fs = File.Create(fullPath))
        {
            // Add some information to the file.
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }

        // Only writes into the cache folder are listed and can trigger eviction. Files written to
        // the temporary path are never tracked or deleted here.
        if (!saveToStreamingAssets)
        {
            SaveToCacheList(URLToName(productURL, keepFileExtension));
            CheckForCacheSize();
        }
    }

    /// <summary>
    /// Eviction treats cacheList as oldest-first. It deletes the file named by the first entry,
    /// rewrites the list as the text after the first '#', and recurses until the size is within the
    /// limit. For example, "a#b#c#" deletes a and leaves "b#c#".
    /// </summary>
    private void CheckForCacheSize()
    {
        if (CheckSizeUsed() > maxCacheSize)
        {
            string cacheList = GetCacheList();
            string cacheListTruncated = cacheList;

            for (int i = 0; i < cacheList.Length; i++)
            {
                if (cacheList[i] == '#')
                {
                    cacheListTruncated = cacheList.Substring(i + 1);
                    break;
                }
            }

            File.Delete(cachePath + cacheList.Split('#')[0]);
            Debug.Log("Removed " + cachePath + cacheList.Split('#')[0]);

            if (File.Exists(cachePath + @"cacheList"))
                File.Delete(cachePath + @"cacheList");

            File.WriteAllText(cachePath + @"cacheList", cacheListTruncated);

            CheckForCacheSize();
        }

    }

    private void SaveToCacheList(string productName)
    {
        string cacheList = GetCacheList() + productName + "#";

        if (File.Exists(cachePath + @"cacheList"))
            File.Delete(cachePath + @"cacheList");

        File.WriteAllText(cachePath + @"cacheList", cacheList);
    }
    
    /// <summary>
    /// Both list files are plain text holding names that each end in '#'. A missing file reads as
    /// an empty list.
    /// </summary>
    private string GetProductCacheList()
    {
        if (File.Exists(cachePath + @"productCacheList"))
        {
            return File.ReadAllText(cachePath + @"productCacheList");
        }
        else
        {
            return string.Empty;
        }
    }

    private string GetCacheList()
    {
        if (File.Exists(cachePath + @"cacheList"))
        {
            return File.ReadAllText(cachePath + @"cacheList");
        }
        else
        {
            return string.Empty;
        }
    }

    private void CreateCacheDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Any earlier entry under returnPath is removed first, so the Add below cannot hit a duplicate
    /// key. If the file is missing, that old entry is still gone and nothing replaces it.
    /// </summary>
    private void LoadBytesFrom(string filePath, string returnPath)
    {
        if (AssetController.Instance.loadedBytes.ContainsKey(returnPath))
            AssetController.Instance.loadedBytes.Remove(returnPath);

        // The stored array holds the whole file, exactly its length.
        byte[] bytes;

        if (File.Exists(filePath))
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                bytesLoaded = false;

                bytes = new byte[fs.Length];
                fs.ReadExactly(bytes, 0, bytes.Length);

                AssetController.Instance.loadedBytes.Add(returnPath,bytes);
                fs.Close();
                fs.Dispose();
            }
        }
        else
        {
            Debug.LogError("File not found: " + filePath);
        }
    }

    /// <summary>
    /// Takes the text after the last '/'. Without keepFileExtension, only the text before the first
    /// '.' is kept. For example, "models/chair.v2.zip" gives "chair.v2.zip" with the extension and
    /// "chair" without it. A null or empty input is returned as it is.
    /// </summary>
    public static string URLToName(string url, bool keepFileExtension = false)
    {
        if (url == string.Empty || url == null)
        {
            return url;
        }

        string[] urlParts = url.Split('/');

        if (urlParts.Length == 0)
            return url;

        string fileName = urlParts[urlParts.Length - 1];

        if (!keepFileExtension)
        {
            urlParts = fileName.Split('.');
            fileName = urlParts[0];
        }

        return fileName;
    }
}
