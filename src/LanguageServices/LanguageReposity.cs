/*
 * Process-wide registry from a language id to its definition and a ready LanguageParser. The
 * single instance is made lazily and registers ShaderlabVSDefinition.ShaderlabVS while it is being
 * built. Register turns the definition into a ProcessedLanguage, compiling its regexes, and wraps
 * it in a parser. GetParser only looks that parser up. GetLanguageId maps a file extension to the
 * id of the first language listing it.
 */
using System.Collections.Generic;

namespace ShaderlabVSPro.LanguageServices
{
    public class LanguageReposity
    {
        #region Fields

        private static object lockObj = new object();

        private static LanguageReposity _instance;

        private Dictionary<string, Language> languages;

        private Dictionary<string, LanguageParser> languageParsers;

        #endregion

        #region Property

        public static LanguageReposity Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // each creating an instance.
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new LanguageReposity();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion

        #region Constructor

        private LanguageReposity()
        {
            this.languages = new Dictionary<string, Language>();
            this.languageParsers = new Dictionary<string, LanguageParser>();
            this.Register(ShaderlabVSDefinition.ShaderlabVS);
        }

        #endregion

        #region Method

        public LanguageParser GetParser(string languageId)
        {
            if (string.IsNullOrEmpty(languageId))
            {
                return null;
            }

            // An unknown id returns null rather than throwing, just as an empty one does.
            return this.languageParsers.ContainsKey(languageId) ? this.languageParsers[languageId] : null;
        }

        /// <summary>
        /// Registering an id that already exists replaces both the definition and its parser, so
        /// later GetParser calls use the new rules.
        /// </summary>
        public void Register(Language language)
        {
            if (!this.languages.ContainsKey(language.Id))
            {
                this.languages.Add(language.Id, language);
                this.languageParsers.Add(language.Id, new LanguageParser(new ProcessedLanguage(language)));
            }
            else
            {
                this.languages[language.Id] = language;
                this.languageParsers[language.Id] = new LanguageParser(new ProcessedLanguage(language));
            }
        }

        /// <summary>
        /// Extensions that differ only in letter case count as equal. An empty string means no
        /// registered language lists the extension.
        /// </summary>
        public string GetLanguageId(string fileExtension)
        {
            foreach (var language in this.languages.Values)
            {
                foreach (var extension in language.Extensions)
                {
                    if (extension.Equals(fileExtension, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return language.Id;
                    }
                }
            }

            return string.Empty;
        }

        #endregion
    }
}
