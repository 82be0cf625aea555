using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

// The player's data: one store of keys (progress, uid, the view keys), kept packed. In normal mode
// it is the player's own data and is saved locally; otherwise it is another player's, only viewed.
public class SecurePrefs
{
    private static SecurePrefs _instance;
    private Dictionary<string, string> data = new Dictionary<string, string>();
    private bool normal = true;

    public static SecurePrefs instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SecurePrefs();
                _instance.preload(null, true);
            }
            return _instance;
        }
    }

    private static string file => Path.Combine(Application.persistentDataPath, "prefs.dat");

    // Every key is kept packed, so secure and plain keys are stored alike.
    public int getInt(string key, int def, bool secure = true)
    {
        return data.TryGetValue(key, out string value) ? int.Parse(value) : def;
    }

    public string getString(string key, string def, bool secure = true)
    {
        return data.TryGetValue(key, out string value) ? value : def;
    }

    public void set(string key, int value, bool secure = true)
    {
        set(key, value.ToString(), secure);
    }

    public void set(string key, string value, bool secure = true)
    {
        data[key] = value;
        write();
    }

    public byte[] save()
    {
        return Encoding.ASCII.GetBytes(packString(JsonConvert.SerializeObject(data)));
    }

    // null reloads the player's own local save, empty bytes clear the data.
    public void preload(byte[] bytes, bool normal)
    {
        this.normal = normal;
        if (bytes == null)
        {
            bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
        }
        data = bytes.Length == 0 ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(unpackString(Encoding.ASCII.GetString(bytes)));
        write();
    }

    private void write()
    {
        if (normal)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(file, save());
        }
    }

    public bool isNormalMode()
    {
        return normal;
    }

    // Reloads the scene so that every manager reads the new data.
    public void posload(Action action = null)
    {
        SceneManager.LoadScene(0);
        if (action != null)
        {
            action();
        }
    }

    public static string packString(string text)
    {
        return string.Concat(Encoding.UTF8.GetBytes(text).Select(b => (b ^ 0x5A).ToString("x2")));
    }

    public static string unpackString(string packed)
    {
        return Encoding.UTF8.GetString(Convert.FromHexString(packed).Select(b => (byte)(b ^ 0x5A)).ToArray());
    }
}
