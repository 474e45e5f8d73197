using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ShaderlabVSPro.LanguageServices
{
    /// <summary>
    /// The HLSL and ShaderLab reference data, read once from the JSON files in the Data folder of
    /// the extension folder.
    /// </summary>
    internal class DataManager
    {
        private static readonly object lockObj = new object();

        private static DataManager instance;

        public static DataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new DataManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// "normal" holds the HLSL and ShaderLab keywords, "reg" the semantics.
        /// </summary>
        public DataCategory<Dictionary<string, List<string>>> Keywords { get; private set; }

        public DataCategory<Dictionary<string, FunctionDocument>> Functions { get; private set; }

        public DataCategory<Dictionary<string, ValueDocument>> Values { get; private set; }

        public IntellisenseCategory Intellisenses { get; private set; }

        private DataManager()
        {
            Keywords = new DataCategory<Dictionary<string, List<string>>>() { Items = Load<Dictionary<string, List<string>>>("keywords.json") };
            Functions = new DataCategory<Dictionary<string, FunctionDocument>>() { Items = Load<Dictionary<string, FunctionDocument>>("functions.json") };
            Values = new DataCategory<Dictionary<string, ValueDocument>>() { Items = Load<Dictionary<string, ValueDocument>>("values.json") };
            Intellisenses = Load<IntellisenseCategory>("intellisense.json");
        }

        private static T Load<T>(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(FileExtensions.ReadFile(Path.Combine(PathManager.ExtensionFolderPath, "Data", fileName)));
        }
    }

    internal class DataCategory<T>
    {
        public T Items { get; set; }
    }

    internal class FunctionDocument
    {
        public string documentation;

        /// <summary>
        /// One signature per overload, such as "float dot(float3 a, float3 b)".
        /// </summary>
        public List<string> Synopsis;
    }

    internal class ValueDocument
    {
        public string documentation;

        public string type;
    }

    /// <summary>
    /// Values offered after a render-state command, a tag key or inside a property drawer, keyed by
    /// the value with its documentation.
    /// </summary>
    internal class IntellisenseDocument
    {
        public string documentation;

        public Dictionary<string, string> values;
    }

    internal class IntellisenseCategory
    {
        public Dictionary<string, IntellisenseDocument> Items;

        public Dictionary<string, IntellisenseDocument> Tags;

        public Dictionary<string, IntellisenseDocument> PropertyDrawers;
    }
}
