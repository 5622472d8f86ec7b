using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;

namespace Identity.Application.Localization
{
    public class LocalizationFileReader
    {
        public LocalizationFileReader(string fileName)
        {
            LoadData(fileName);
        }

        List<LocalizationModel> localizationDataList { get; set; }

        /// <summary>
        /// This Method get data from json and inject it in localizationDataList
        /// to decouple this class from any feature this method will get the file name 
        /// </summary>
        /// <returns></returns>
        void LoadData(string fileName)
        {
            // The file is read from "Localization/<fileName>.json" beside the entry assembly. A
            // missing or invalid file throws from the constructor.
            string assemblyLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            this.localizationDataList = JsonConvert.DeserializeObject<List<LocalizationModel>>(File.ReadAllText(assemblyLocation + "/Localization/" + fileName + ".json"));
        }

        public string GetValue(string key)
        {
            // Key matching ignores case. If keys are duplicated, the first entry wins.
            var localizationValue = this.localizationDataList.FirstOrDefault(entry => entry.Key.ToLower() == key.ToLower())?.LocalizedValue;
            if (localizationValue != null)
            {
                // Uses the exact culture name, such as "en-US", with no fallback to "en". A
                // missing culture throws KeyNotFoundException.
                return localizationValue[CultureInfo.CurrentCulture.Name];
            }
            // An unknown key returns null rather than throwing.
            return null;
        }

    }

    public class LocalizationModel
    {
        public string Key { get; set; }
        public Dictionary<string, string> LocalizedValue { get; set; }
    }
}
