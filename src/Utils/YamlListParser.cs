/*
 * Turns YAML into a list of T by sending tagged sequence items to registered delegates. Callers
 * register a Creator per tag with AddCreator, load text with ParseFile or ParseData, and then call
 * ParseListFromName. That method looks in every document whose root is a mapping for each entry
 * with a scalar key equal to the name and a sequence value. Each item in such a sequence whose
 * shorthand tag text matches a registered tag goes to that Creator, which appends to the shared
 * result list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QiHe.Yaml.Grammar;
namespace Utils
{
    internal class YamlListParser<T>
    {

        #region Constructors

        public delegate void Creator(DataItem item, ref List<T> resultList);

        private YamlStream _yamlStream;

        private Dictionary<string, Creator> _creators = new Dictionary<string, Creator>();

        public YamlListParser()
        {}

        #endregion

        #region Public methods

        /// <summary>
        /// A later call with the same tag replaces the earlier delegate.
        /// </summary>
        public void AddCreator(string tag, Creator creator)
        {
            this._creators[tag] = creator;
        }

        /// <summary>
        /// Replaces any stream from an earlier parse, even on failure, and returns the parser's
        /// success flag. Exceptions from File.ReadAllText are not caught.
        /// </summary>
        public bool ParseFile(string fileName)
        {
            bool parsingResult = true;

            YamlParser yamlParser = new YamlParser();
            TextInput input = new TextInput(File.ReadAllText(fileName));
            bool success;

            this._yamlStream = yamlParser.ParseYamlStream(input, out success);
            if (!success)
                parsingResult = false;

            return parsingResult;
        }

        public bool ParseData(string data)
        {
            bool parsingResult = true;

            TextInput input = new TextInput(data);
            YamlParser yamlParser = new YamlParser();
            bool success;

            this._yamlStream = yamlParser.ParseYamlStream(input, out success);

            if (!success)
                parsingResult = false;

            return parsingResult;
        }

        /// <summary>
        /// Needs a prior ParseFile or ParseData call. Matching entries from all documents add to
        /// one list, and a name that matches nothing yields an empty list.
        /// </summary>
        public List<T> ParseListFromName(string name)
        {
            List<T> parsingResult = new List<T>();

            foreach(var document in this._yamlStream.Documents)
            {
                Mapping mapping = document.Root as Mapping;
                if (mapping == null)
                    continue;

                foreach(var entry in mapping.Entries)
                {
                    Sequence sequence = entry.Value as Sequence;
                    string entryName = entry.Key is Scalar ? (entry.Key as Scalar).Text : string.Empty;

                    if (sequence == null || entryName != name)
                        continue;

                    parseSequence(sequence, ref parsingResult);
                }
            }

            return parsingResult;
        }

        private void parseSequence(Sequence seq, ref List<T> parsingResult)
        {
            foreach(var item in seq.Entries)
            {
                // Items with no shorthand tag, or with a tag that has no registered Creator, are
                // skipped silently.
                if (item.Property == null || item.Property.Tag == null || !(item.Property.Tag is ShorthandTag))
                    continue;

                ShorthandTag tag = item.Property.Tag as ShorthandTag;
                if (tag.Chars.Count <= 0)
                    continue;

                StringBuilder tagName = new StringBuilder();
                foreach(var c in tag.Chars)
                {
                    tagName.Append(c);
                }
                string tagString = tagName.ToString();
                if (string.IsNullOrEmpty(tagString) || !this._creators.ContainsKey(tagString))
                    continue;

                this._creators[tagString](item, ref parsingResult);
            }
        }

        #endregion
    }
}
