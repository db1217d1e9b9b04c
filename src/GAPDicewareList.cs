/*
 * Asset holding a word list; GetWord returns one entry chosen uniformly at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class GAPDicewareList : ScriptableObject
{
    public List<string> WordList;

    public string GetWord()
    {
        int i = Random.Range(0, WordList.Count);

        return WordList[i];
    }
}
