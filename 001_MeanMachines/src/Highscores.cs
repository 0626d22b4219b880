using System.Xml.Serialization;
using EasyStorage;

namespace MeanMachines {
    /// <summary>
    /// A single highscore entry with...
    /// </summary>
    public class HighscoreEntry {
        /// <summary>
        /// XmlSerializer, which this file imports, only handles public read/write properties and
        /// needs the parameterless constructor below, so keep both for entries to save and load.
        /// </summary>
        private string name;
        /// <summary>
        /// The name of the entry.
        /// </summary>
        public string Name {
            get { return name; }
            set { name = value; }
        }

        private int travelDistance;
        /// <summary>
        /// The Traveldistance.
        /// </summary>
        public int TravelDistance {
            get { return travelDistance; }
            set { travelDistance = value; }
        }

        private int score;
        /// <summary>
        /// The Score.
        /// </summary>
        public int Score {
            get { return score; }
            set { score = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HighscoreEntry() { }
        /// <summary>
        /// Constructor
        /// </summary>
        public HighscoreEntry(string name, int travelDistance, int score) {
            Name = name;
            TravelDistance = travelDistance;
            Score = score;
        }
    }
}
