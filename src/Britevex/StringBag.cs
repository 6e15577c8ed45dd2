/*
 * Maps string codes to per-language text loaded once from the GameData/StringBag JSON, and swaps a
 * "#sb(code)" tag inside a string for the text in the chosen language. Translate finds the tag
 * with GetCode, looks the code up with GetString and replaces the tag with ApplyValue. The
 * TranslateFormat overloads do the same to a format string, translate each argument the same way,
 * then call string.Format. The overloads without a language argument read G.MainContext.Language
 * on every call.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Britevex
{
    public class StringBag
    {
        /// <summary>
        /// One table row: the code GetString looks up, plus one text field for each Language value
        /// it can return.
        /// </summary>
        private struct Entity
        {
            public string Code;
            public string English;
            public string Korean;
            public string German;
            public string Spanish;
            public string French;
            public string Italian;
            public string Dutch;
            public string Portuguese;
            public string Turkish;
            public string Indonesian;
            public string Russian;
            public string ChineseSimplified;
            public string ChineseTraditional;
            public string Japanese;
            public string Arabic;
            public string Thai;
        }

        /// <summary>
        /// Keyed by Entity.Code, filled only in the constructor and only read after that.
        /// </summary>
        private Dictionary<string, StringBag.Entity> dataTable = new Dictionary<string, StringBag.Entity>();

        public StringBag()
        {
            this.dataTable.Clear();
            StringBag.Entity[] entities = GameDataJsonHelper.Load<StringBag.Entity[]>("GameData/StringBag");
            for (int i = 0; i < entities.Length; i++)
            {
                StringBag.Entity entity = entities[i];
                // For duplicate codes the first row in the array wins; later rows with the same
                // code are skipped, where Add would throw.
                if (!this.dataTable.ContainsKey(entity.Code))
                {
                    this.dataTable.Add(entity.Code, entity);
                }
            }
        }

        private string ApplyValue(string src, string code, string value)
        {
            // Every occurrence of this exact tag is replaced, so "#sb(a) #sb(a)" gets the value
            // twice, while a tag with a different code is left as written.
            return src.Replace(string.Format("#sb({0})", code), value);
        }

        public string GetString(string code, Language language)
        {
            StringBag.Entity entity;
            if (this.dataTable.TryGetValue(code, out entity))
            {
                string text;
                // Any Language value without its own case falls back to the English text.
                switch (language)
                {
                    case Language.English:
                        text = entity.English;
                        break;
                    case Language.Korean:
                        text = entity.Korean;
                        break;
                    case Language.German:
                        text = entity.German;
                        break;
                    case Language.Spanish:
                        text = entity.Spanish;
                        break;
                    case Language.French:
                        text = entity.French;
                        break;
                    case Language.Italian:
                        text = entity.Italian;
                        break;
                    case Language.Dutch:
                        text = entity.Dutch;
                        break;
                    case Language.Portuguese:
                        text = entity.Portuguese;
                        break;
                    case Language.Turkish:
                        text = entity.Turkish;
                        break;
                    case Language.Indonesian:
                        text = entity.Indonesian;
                        break;
                    case Language.Russian:
                        text = entity.Russian;
                        break;
                    case Language.ChineseSimplified:
                        text = entity.ChineseSimplified;
                        break;
                    case Language.ChineseTraditional:
                        text = entity.ChineseTraditional;
                        break;
                    case Language.Japanese:
                        text = entity.Japanese;
                        break;
                    case Language.Arabic:
                        text = entity.Arabic;
                        break;
                    case Language.Thai:
                        text = entity.Thai;
                        break;
                    default:
                        text = entity.English;
                        break;
                }
                // The data stores line breaks as the two characters backslash and n, and they
                // become real newlines here.
                return text.Replace("\\n", "\n");
            }
            // An unknown code yields the literal "None", which then replaces the tag, so a missing
            // entry shows up as that word.
            return "None";
        }

        public string GetCode(string str)
        {
            // The shortest tag, "#sb(x)", is six characters long, so shorter strings cannot hold
            // one. Example: in "Hi #sb(greet)!" the tag starts at index 3 and the ")" is at 12,
            // giving Substring(7, 5) = "greet".
            if (!string.IsNullOrEmpty(str) && str.Length > 5)
            {
                int end = -1;
                int start = str.IndexOf("#sb(");
                if (start > -1)
                {
                    // The ")" is searched from the tag's start onward, so an earlier ")" is
                    // ignored; if none follows, end stays -1 and the result is empty.
                    end = str.IndexOf(")", start);
                }
                if (end > -1)
                {
                    return str.Substring(start + 4, end - (start + 4));
                }
            }
            return string.Empty;
        }

        public string Translate(string str, Language language)
        {
            string code = this.GetCode(str);
            // Only the first tag's code is looked up; strings without a tag, with an unclosed tag
            // or with "#sb()" come back unchanged.
            return string.IsNullOrEmpty(code) ? str : this.ApplyValue(str, code, this.GetString(code, language));
        }
        public string Translate(string str)
        {
            string code = this.GetCode(str);
            return string.IsNullOrEmpty(code) ? str : this.ApplyValue(str, code, this.GetString(code, G.MainContext.Language));
        }

        public string TranslateFormat(string format, params object[] args)
        {
            string code = this.GetCode(format);
            // Each argument is turned into text and run through Translate, so an argument may
            // itself be a "#sb(code)" string, while other arguments pass through as their ToString
            // value.
            string[] translatedArgs = args.Select(a => this.Translate(a.ToString())).ToArray<string>();
            // The translated text becomes the format, so its placeholders are filled from translatedArgs:
            // English "Earn {0}" with argument 5 gives "Earn 5".
            return string.Format(string.IsNullOrEmpty(code) ? format : this.ApplyValue(format, code, this.GetString(code, G.MainContext.Language)), translatedArgs);
        }

        /// <summary>
        /// Does the same as the params overload for a fixed number of arguments, without building
        /// an array.
        /// </summary>
        public string TranslateFormat(string format, object arg0)
        {
            string code = this.GetCode(format);
            return string.Format(string.IsNullOrEmpty(code) ? format : this.ApplyValue(format, code, this.GetString(code, G.MainContext.Language)), this.Translate(arg0.ToString()));
        }

        public string TranslateFormat(string format, object arg0, object arg1)
        {
            string code = this.GetCode(format);
            return string.Format(string.IsNullOrEmpty(code) ? format : this.ApplyValue(format, code, this.GetString(code, G.MainContext.Language)), this.Translate(arg0.ToString()), this.Translate(arg1.ToString()));
        }

        public string TranslateFormat(string format, object arg0, object arg1, object arg2)
        {
            string code = this.GetCode(format);
            return string.Format(string.IsNullOrEmpty(code) ? format : this.ApplyValue(format, code, this.GetString(code, G.MainContext.Language)), this.Translate(arg0.ToString()), this.Translate(arg1.ToString()), this.Translate(arg2.ToString()));
        }
    }

    
}
