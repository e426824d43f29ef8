// Stand-in for the Unity localization asset that the scripts use: the service holding the current
// language, and UILocalization, which shows its Key's translation in the Text on its GameObject.
// The table is the project's data, Resources/Localization.csv: a key a row, a language a column.
using System.IO;
using System.Linq;
using UnityEngine.UI;

namespace Localization
{
    public class LocalizationService
    {
        public static LocalizationService Instance { get; } = new LocalizationService();

        readonly string[][] table = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization.csv"))
            .Select(line => line.Split(',')).ToArray();
        string localization;

        /// <summary>Setting it, even to the same language, puts every key's translation in its Text;
        /// a language the table lacks shows the first column's.</summary>
        public string Localization
        {
            get => localization;
            set
            {
                localization = value;
                int column = System.Math.Max(1, System.Array.IndexOf(table[0], value));
                foreach (var ui in UnityEngine.Object.FindObjectsOfType<UILocalization>(true))
                {
                    var row = table.FirstOrDefault(r => r[0] == ui.Key);
                    if (row != null) ui.GetComponent<Text>().text = row[column];
                }
            }
        }
    }

    public class UILocalization : UnityEngine.MonoBehaviour
    {
        public string Key;
    }
}
