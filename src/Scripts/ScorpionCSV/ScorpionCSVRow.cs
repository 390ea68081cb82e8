/*
 * A single table row, holding field values keyed by column name.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.ScorpionCSV
{
    public class ScorpionCSVRow
    {
        public Dictionary<String, String> Columns = new Dictionary<string, string>();
    }
}
