// Stand-in for the game's Room: one room of a dungeon, with its theme and size.
using System;
using UnityEngine;

public class Room : MonoBehaviour
{
    [Flags]
    public enum Theme
    {
        None = 0,
        Crypt = 1,
        SunkenCrypt = 2,
        Cave = 4,
        ForestCrypt = 8,
        GoblinCamp = 0x10,
        MeadowsVillage = 0x20,
        MeadowsFarm = 0x40,
        DvergerTown = 0x80,
        DvergerBoss = 0x100,
        ForestCryptHildir = 0x200,
        CaveHildir = 0x400,
        PlainsFortHildir = 0x800,
        AshlandRuins = 0x1000,
        FortressRuins = 0x2000
    }

    public Vector3Int m_size = new Vector3Int(8, 4, 8);
    public Theme m_theme = Theme.Crypt;
    public bool m_entrance;
    public bool m_endCap;
}
