/*
 * Keeps one record as save.json: Save ensures the folder exists and overwrites the whole file with
 * JsonUtility output, while Load gives null when the file is absent and otherwise the GameSaveData
 * that JsonUtility reads back.
 */
using System.IO;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Reads and writes the single save record as JSON under Application.persistentDataPath.
    /// </summary>
    public static class SaveSystem
    {
        const string FileName = "save.json";

        static string SavePath => Path.Combine(Application.persistentDataPath, FileName);

        public static bool SaveExists()
        {
            return File.Exists(SavePath);
        }

        public static void Save(GameSaveData data)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SavePath, JsonUtility.ToJson(data));
        }

        public static GameSaveData Load()
        {
            if (!SaveExists())
                return null;

            return JsonUtility.FromJson<GameSaveData>(File.ReadAllText(SavePath));
        }
    }
}
