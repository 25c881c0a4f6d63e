/*
 * Keeps the offline progress in PlayerPrefs. The static constructor loads every field the first
 * time the class is touched, game code then edits the public fields, and SaveData writes them all
 * back, saves the local user and flushes. Integer lists are stored as comma-joined strings through
 * Load and Save, and energy is stored as JSON of a SerializableEnergyManager. Coins have no key
 * here: they read and write the multiplayer local user, which SaveData persists through
 * SaveDataToLocal. Unlocks and best-score updates save at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The offline save: loaded from PlayerPrefs on first use, written back by SaveData.
public static class DataSaveManager
{
    public static ProtectedInt lives;
    public static int maxLives;
    public static EnergyManager energy;
    public static List<int> BestPerLevel;
    public static int completedlevels;
    public static int activecheckpoints;
    public static int totalStars;
    public static int superShots;
    public static bool AdsOff;
    public static int[] UpgradeLevel;
    public static List<int> uniformsUnlocked;
    public static List<int> bootsUnlocked;
    public static List<int> ballsUnlocked;
    public static int LoggedType;
    public static int daysToShowRate;
    public static int lastDay;

    // Coins are the local user's coins, kept and saved with the user.
    public static int coins
    {
        get { return MultiplayerParams.Instance.localUser.coin; }
        set { MultiplayerParams.Instance.localUser.coin = value; }
    }

    static DataSaveManager()
    {
        LoadData();
    }

    public static void LoadData()
    {
        maxLives = PlayerPrefs.GetInt("MaxLives", 5);
        // A first run starts with full lives, because Lives defaults to the loaded MaxLives, which
        // is 5 unless saved otherwise.
        lives = PlayerPrefs.GetInt("Lives", maxLives);
        string energyJson = PlayerPrefs.GetString("Energy", "");
        // A missing or empty Energy string builds a fresh manager from null. Otherwise the saved
        // JSON is deserialized.
        energy = energyJson == "" ? new SerializableEnergyManager(null).ToEnergyManager() : JsonUtility.FromJson<SerializableEnergyManager>(energyJson).ToEnergyManager();
        BestPerLevel = Load("BestPerLevel", "");
        completedlevels = PlayerPrefs.GetInt("CompletedLevels", 0);
        activecheckpoints = PlayerPrefs.GetInt("ActiveCheckpoints", 0);
        totalStars = PlayerPrefs.GetInt("TotalStars", 0);
        superShots = PlayerPrefs.GetInt("SuperShots", 0);
        AdsOff = PlayerPrefs.GetInt("AdsOff", 0) == 1;
        // UpgradeLevel stays null until it has been saved once. SaveData skips null, so the key
        // stays absent.
        UpgradeLevel = PlayerPrefs.HasKey("UpgradeLevel") ? Load("UpgradeLevel", "").ToArray() : null;
        // The default gear (item 0) is owned from the start.
        uniformsUnlocked = Load("UniformsUnlocked", "0");
        bootsUnlocked = Load("BootsUnlocked", "0");
        ballsUnlocked = Load("BallsUnlocked", "0");
        LoggedType = PlayerPrefs.GetInt("LoggedType", 0);
        daysToShowRate = PlayerPrefs.GetInt("DaysToShowRate", 0);
        lastDay = PlayerPrefs.GetInt("LastDay", 0);
        // Recharges are checked only after energy is loaded, so time that passed while the game
        // was closed is applied now.
        energy.CheckForRecharges();
    }

    public static void SaveData()
    {
        PlayerPrefs.SetInt("MaxLives", maxLives);
        PlayerPrefs.SetInt("Lives", lives);
        PlayerPrefs.SetString("Energy", JsonUtility.ToJson(new SerializableEnergyManager(energy)));
        Save("BestPerLevel", BestPerLevel);
        PlayerPrefs.SetInt("CompletedLevels", completedlevels);
        PlayerPrefs.SetInt("ActiveCheckpoints", activecheckpoints);
        PlayerPrefs.SetInt("TotalStars", totalStars);
        PlayerPrefs.SetInt("SuperShots", superShots);
        PlayerPrefs.SetInt("AdsOff", AdsOff ? 1 : 0);
        if (UpgradeLevel != null)
            Save("UpgradeLevel", new List<int>(UpgradeLevel));
        Save("UniformsUnlocked", uniformsUnlocked);
        Save("BootsUnlocked", bootsUnlocked);
        Save("BallsUnlocked", ballsUnlocked);
        PlayerPrefs.SetInt("LoggedType", LoggedType);
        PlayerPrefs.SetInt("DaysToShowRate", daysToShowRate);
        PlayerPrefs.SetInt("LastDay", lastDay);
        MultiplayerParams.Instance.localUser.SaveDataToLocal();
        PlayerPrefs.Save();
    }

    public static void UpdateBestPerLevel(int level, int score)
    {
        // Pads the list with zeros until the index exists. For example, level 3 with Count 1 adds
        // three zeros, giving Count 4.
        while (BestPerLevel.Count <= level)
            BestPerLevel.Add(0);
        // The score is kept only if it is higher, but the data is saved either way.
        if (score > BestPerLevel[level])
            BestPerLevel[level] = score;
        SaveData();
    }

    public static void UnlockUniform(int id)
    {
        Unlock(uniformsUnlocked, id);
    }

    public static void UnlockBoots(int id)
    {
        Unlock(bootsUnlocked, id);
    }

    public static void UnlockBall(int id)
    {
        Unlock(ballsUnlocked, id);
    }

    static void Unlock(List<int> list, int id)
    {
        // Duplicate ids are ignored, and the list is saved even when nothing changed.
        if (!list.Contains(id))
            list.Add(id);
        SaveData();
    }

    static List<int> Load(string key, string fallback)
    {
        List<int> list = new List<int>();
        // With RemoveEmptyEntries, an empty string yields an empty list, and "0,3,7" yields [0, 3,
        // 7]. int.Parse throws on any entry that is not a number.
        foreach (string s in PlayerPrefs.GetString(key, fallback).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            list.Add(int.Parse(s));
        return list;
    }

    static void Save(string key, List<int> list)
    {
        // [0, 3] is stored as "0,3". An empty list is stored as "", which Load reads back as empty
        // rather than falling back to "0", because the key now exists.
        PlayerPrefs.SetString(key, string.Join(",", list));
    }
}
