using System.Collections.Generic;
using UnityEngine;

namespace card.io.veldebex
{
    /// <summary>
    /// The words the dictionary found this round, their types, and the point value of each card.
    /// </summary>
    public class words : MonoBehaviour
    {
        public Dictionary<string, string> fetchedWords = new Dictionary<string, string>();
        public Dictionary<string, string> fetchedWordType = new Dictionary<string, string>();
        /// <summary>
        /// Scrabble letter values; the special card counts 0.
        /// </summary>
        public Dictionary<string, float> wordPt = new Dictionary<string, float>()
        {
            {"A", 1}, {"B", 3}, {"C", 3}, {"D", 2}, {"E", 1}, {"F", 4}, {"G", 2}, {"H", 4}, {"I", 1},
            {"J", 8}, {"K", 5}, {"L", 1}, {"M", 3}, {"N", 1}, {"O", 1}, {"P", 3}, {"Q", 10}, {"R", 1},
            {"S", 1}, {"T", 1}, {"U", 1}, {"V", 4}, {"W", 4}, {"X", 8}, {"Y", 4}, {"Z", 10}, {"special", 0}
        };

        /// <summary>
        /// fetchWord stores only found, inoffensive words, so a stored word is a valid one.
        /// </summary>
        public bool CheckWord(string word)
        {
            return fetchedWords.ContainsKey(word);
        }
    }
}
