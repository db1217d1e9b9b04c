/*
 * Loads the scoring rubric from a CSV resource into a static lookup keyed by choice id. Load reads
 * the text asset, SplitCsvGrid turns it into a [column, row] string grid by running SplitCsvLine's
 * regex over each line, and BuildRuleTable turns each data row into a Rule. Rule converts the
 * three score-effect cells to floats, and the literal text "null" marks a skill that the choice
 * does not score.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Adapt.Utils
{
    public static class Rubric
    {
        private static TextAsset csvFile; // Reference here
        /// <summary>
        /// BuildRuleTable fills this with the second CSV column (choice_id) as the key;
        /// Dictionary.Add throws if a key is already present, and nothing here ever clears the
        /// table.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, Rule> ruleTable = new System.Collections.Generic.Dictionary<string, Rule>();

        public static void Load()
        {
            csvFile = Resources.Load("Assessment Engine - Rubric") as TextAsset;
            string[,] grid = SplitCsvGrid(csvFile.text);
            BuildRuleTable(grid);
        }

        public static void DebugOutputGrid(string[,] grid)
        {
            string outText = string.Empty;
            for (int y = 0; y < grid.GetUpperBound(1); y++)
            {
                for (int x = 0; x < grid.GetUpperBound(0); x++)
                {
                    outText += grid[x, y];
                    outText += "|";
                }
                outText += "\n";
            }
            Debug.Log(outText);
        }

        /// <summary>
        /// One rubric row: the scene and choice it applies to and, for each of three skills, a
        /// score change plus a flag saying whether that skill is scored at all.
        /// </summary>
        public struct Rule
        {
            public string scene_id;
            public string choice_id;
            public string choice_text;
            public float communication_score_effect;
            public float gender_awareness_score_effect;
            public float culture_awareness_score_effect;

            public bool communication_is_scored;
            public bool gender_awareness_is_scored;
            public bool culture_awareness_is_scored;

            public Rule(string _scene_id, string _choice_id, string _choice_text, string _communication_score_effect, string _gender_awareness_score_effect, string _culture_awareness_score_effect)
            {
                scene_id = _scene_id;
                choice_id = _choice_id;
                choice_text = _choice_text;

                // Only the exact string "null" means unscored, which is stored as false with a
                // zero effect, so a zero effect on its own does not tell an unscored skill from a
                // scored one that has no change.
                if (_communication_score_effect != "null")
                {
                    communication_is_scored = true;
                    // Any other value must parse as a float with a dot decimal point, or
                    // float.Parse throws.
                    communication_score_effect = float.Parse(_communication_score_effect, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    communication_is_scored = false;
                    communication_score_effect = 0.0f;
                }

                if (_gender_awareness_score_effect != "null")
                {
                    gender_awareness_is_scored = true;
                    gender_awareness_score_effect = float.Parse(_gender_awareness_score_effect, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    gender_awareness_is_scored = false;
                    gender_awareness_score_effect = 0.0f;
                }

                if (_culture_awareness_score_effect != "null")
                {
                    culture_awareness_is_scored = true;
                    culture_awareness_score_effect = float.Parse(_culture_awareness_score_effect, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    culture_awareness_is_scored = false;
                    culture_awareness_score_effect = 0.0f;
                }
            }
        }

        public static void BuildRuleTable(string[,] grid)
        {
            // Row 0 is the header and is skipped; the grid's row upper bound equals the line
            // count, so y runs through every line after the header. Columns are read as scene,
            // choice, text, then the communication, gender and culture effects.
            for (int y = 1; y < grid.GetUpperBound(1); y++)
            {
                // Only read rows where the choice_id isnt empty
                if (!string.IsNullOrEmpty(grid[1, y]))
                {
                    // A kept row needs all six cells: a missing effect cell arrives as null, which
                    // is not "null", so float.Parse in Rule throws.
                    ruleTable.Add(grid[1, y], new Rule(grid[0, y], grid[1, y], grid[2, y], grid[3, y], grid[4, y], grid[5, y]));
                }
            }
        }

        public static string[,] SplitCsvGrid(string csvText)
        {
            // Splits only on '\n', so CRLF lines keep their '\r'; the line regex does not take
            // '\r' into unquoted values.
            string[] lines = csvText.Split("\n"[0]);

            // finds the max width of row
            int width = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string[] row = SplitCsvLine(lines[i]);
                width = Mathf.Max(width, row.Length);
            }

            // creates new 2D string grid to output to
            string[,] outputGrid = new string[width + 1, lines.Length + 1];
            for (int y = 0; y < lines.Length; y++)
            {
                string[] row = SplitCsvLine(lines[y]);
                for (int x = 0; x < row.Length; x++)
                {
                    outputGrid[x, y] = row[x];

                    // replace "" with " in the output
                    outputGrid[x, y] = outputGrid[x, y].Replace("\"\"", "\"");
                }
            }

            return outputGrid;
        }

        public static string[] SplitCsvLine(string line)
        {
            // Each match is one field, held in the named group x, which ExplicitCapture makes
            // group 1. A field is either an empty field before a comma, a quoted field without its
            // outer quotes (doubled quotes are left in and undone by SplitCsvGrid), or a run of
            // characters other than comma and line breaks. The optional trailing comma consumes
            // the separator.
            return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
                @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
                System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                    select m.Groups[1].Value).ToArray();
        }
    }
}
