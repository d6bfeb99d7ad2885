/*
 * Per-weapon spawn weights, saved as named .weaponset files under WeaponSets through Serializer.
 * ValueArray has one slot per WeaponType. Load returns a new set with every weight zero when
 * deserialization yields null, and CreateDefaultFiles saves Default with weight 2 for each weapon.
 */
using UnityEngine;
using System;
using System.IO;

public class WeaponSet
{
    public string name;
    public int[] ValueArray;

    public WeaponSet()
    {
        ValueArray = new int[Enum.GetNames(typeof(WeaponType)).Length];
    }
    public void Save(string name)
    {
        this.name = name;
        Serializer<WeaponSet>.Serialize(this, @"WeaponSets\" + name + ".weaponset");
    }

    public static WeaponSet Load(string name)
    {
        WeaponSet set = Serializer<WeaponSet>.Deserialize(@"WeaponSets\" + name + ".weaponset");
        if (set == null)
        {
            set = new WeaponSet();
        }
        return set;
    }

    public static void CreateDefaultFiles()
    {
        Directory.CreateDirectory(@"WeaponSets");
        WeaponSet defSet = new WeaponSet();
        for (int i = 0; i < defSet.ValueArray.Length; i++)
        {
            defSet.ValueArray[i] = 2;
        }
        defSet.Save("Default");
    }


}
