using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

namespace Utils
{
    /// <summary>
    /// Cursor-style reader over LitJson. Begin and BeginArray push nodes onto a stack, and arrays
    /// also push an enumerator. Read methods resolve labels against the top node, which inside an
    /// array is the current element.
    /// </summary>
    public class JSONDataReader : IDataReader, ILoggable
    {
        private          string                    _data;
        private readonly Stack<IEnumerator>        _listEnumeratorStack = new Stack<IEnumerator>();
        private readonly Stack<JsonData>           _nodeStack           = new Stack<JsonData>();
        private          IEnumerator               _listEnumerator;
        /// <summary>
        /// Counts nesting levels entered by OpenArray, Begin, BeginArray and BeginUnNamedArray, and
        /// is decremented by End. Open and Close leave it unchanged.
        /// </summary>
        private          int                       _startRef;


        #region Constructors

        public JSONDataReader(string jsonData)
        {
            this._startRef = 0;
            this._data = jsonData;
        }

        #endregion Constructors

        #region DocumentBuilder Implementation

        /// <summary>
        /// Start parses data.
        /// </summary>
        /// <returns>Returns true if data start parsing successful.</returns>
        public virtual bool Open()
        {
            bool res = false;

            // Parse exceptions are swallowed, so a false return is the only signal. On failure
            // nothing is pushed.
            try
            {
                JsonData jsonRoot = JsonMapper.ToObject(this._data);
                if (jsonRoot != null)
                {
                    this._nodeStack.Push(jsonRoot);
                    res = true;
                }
                else
                {
                    Close();
                }
            }
            catch (Exception exception)
            {}

            return res;
        }

        public bool IsItArrayInSquareBrackets()
        {
            // Only the first and last characters are checked, so leading or trailing whitespace
            // makes this false.
            return _data.Length > 0 && _data[0] == '[' && _data[_data.Length-1] == ']';
        }

        public bool IsEmptyContent()
        {
            // Anything shorter than three characters, such as "{}" or "[]", counts as empty.
            return _data.Length < 3;
        }

        /// <summary>
        /// Start parsing array and return array size .
        /// </summary>
        /// <returns>Returns array size if JSONArray found, otherwise returns 0.</returns>
        public virtual int OpenArray()
        {
            int arrayFound = 0;

            try
            {
                // Reparses _data from scratch. A non-array root closes the reader and returns 0,
                // while an empty array is still pushed and also returns 0.
                JsonData jsonRoot = JsonMapper.ToObject(this._data);
                if (jsonRoot != null && jsonRoot.IsArray)
                {
                    this._nodeStack.Push(jsonRoot);
                    ++(this._startRef);
                    arrayFound = jsonRoot.Count;
                }
                else
                {
                    Close();
                }
            }
            catch (Exception exception)
            {}

            return arrayFound;
        }

        /// <summary>
        /// Close reader.
        /// </summary>
        public virtual void Close()
        {
            // Clears both stacks but leaves _startRef as it is.
            this._nodeStack.Clear();
            this._listEnumeratorStack.Clear();
            this._listEnumerator = null;
        }

        /// <summary>
        /// Begin searching for node with label.
        /// </summary>
        /// <param name="label">Label expected.</param>
        /// <returns>True if node will be find.</returns>
        public virtual bool Begin(string label)
        {
            // Needs a node on the stack, because GetTopNode returns null when it is empty and
            // Count would then throw.
            JsonData node  = GetTopNode();
            if (node.Count == 0)
                return false;

            // Checked first so a missing label returns false without reaching the indexer.
            if (node.Keys.Contains(label) == false)
                return false;
            JsonData jsonObject = node[label];
            // Scalar values are pushed too. Labelled reads find nothing until End, while ReadNode
            // reads the pushed value itself.
            if (jsonObject != null)
            {
                this._nodeStack.Push(jsonObject);
                ++(this._startRef);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closing node.
        /// </summary>
        public virtual void End()
        {
            // Must be paired with a successful Begin. Calling it after Begin returned false pops
            // the parent instead.
            this._nodeStack.Pop();
            --(this._startRef);
        }

        /// <summary>
        /// Start parsing array with unnamed values and return array size .
        /// </summary>
        /// <returns>Returns array size if JSONArray found, otherwise returns 0.</returns>
        public virtual int BeginUnNamedArray()
        {
            // Peek throws if nothing is open. The same array node is pushed a second time so
            // EndArray's End pops only the copy. An empty array is still entered and returns 0, so
            // EndArray is needed even then.
            JsonData jsonObject = this._nodeStack.Peek();

            if (jsonObject != null && jsonObject.IsArray) {
                this._nodeStack.Push(jsonObject);
                ++(this._startRef);
                this._listEnumerator = ((IEnumerable)jsonObject).GetEnumerator();
                this._listEnumerator.MoveNext();

                this._listEnumeratorStack.Push(this._listEnumerator);
                return jsonObject.Count;
            }
            else
            {
                return 0;
            }
        }

        public virtual int BeginArray(string label, string arrayElementLabel)
        {
            JsonData node  = GetTopNode();

            JsonData jsonArray = null;

            // A null label takes the current top node as the array, which inside an array is the
            // current element.
            if (label == null) {
                jsonArray = node;
            }
            else
            {
                jsonArray = GetArrayByName(node, label);
            }



            // Missing or empty arrays are not entered. When this returns 0 the caller must not
            // call EndArray.
            if (jsonArray != null && jsonArray.Count > 0) {
                this._nodeStack.Push(jsonArray);
                ++(this._startRef);
                this._listEnumerator = ((IEnumerable)jsonArray).GetEnumerator();
                this._listEnumerator.MoveNext();

                this._listEnumeratorStack.Push(this._listEnumerator);
                return jsonArray.Count;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Closing array.
        /// </summary>
        public virtual void EndArray()
        {
            // Restores the enclosing array's enumerator so an outer array resumes at its current
            // element. Pop throws if no array is open.
            this._listEnumeratorStack.Pop();
            if (this._listEnumeratorStack.Count > 0)
            {
                this._listEnumerator = this._listEnumeratorStack.Peek();
            }
            else
            {
                this._listEnumerator = null;
            }
            this.End();
        }

        /// <summary>
        /// Move to new array element
        /// </summary>
        public virtual void GoToNextArrayElement()
        {
            // The enumerator was already moved to the first element when the array was entered, so
            // call this once after handling each element.
            if (this.IsArrayMode == true && this._listEnumerator.Current != null) {
                this._listEnumerator.MoveNext();
            }
        }


        #region Read (int) methods

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <returns>True if node found.</returns>
        public virtual bool Read(string label, ref int value)
        {
            JsonData jsonNode = GetValueByName(GetTopNode(), label);
            // Only int nodes are accepted. Long or double values leave value unchanged and return
            // false.
            if (jsonNode != null && jsonNode.IsInt == true) {
                value = (int)jsonNode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <param name="defaultValue">Value set to value if label not found.</param>
        /// <returns>True if node found.</returns>
        public virtual bool ReadOut(string label, out int value, int defaultValue = -1)
        {
            // When the label is missing or has another type, value keeps defaultValue.
            value = defaultValue;
            return Read(label, ref value);
        }

        #endregion Read (int) methods

        #region Read (long) methods

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <returns>True if node found.</returns>
        public virtual bool Read(string label, ref long value)
        {
            JsonData jsonNode = GetValueByName(GetTopNode(), label);
            if (jsonNode != null) {
                if (jsonNode.IsLong == true) {
                    value = (long)jsonNode;
                    return true;
                }

                // An int node is widened to long.
                if (jsonNode.IsInt == true)
                {
                    value = (int)jsonNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <param name="defaultValue">Value set to value if label not found.</param>
        /// <returns>True if node found.</returns>
        public virtual bool ReadOut(string label, out long value, long defaultValue = -1)
        {
            value = defaultValue;
            return Read(label, ref value);
        }

        #endregion Read (long) methods

        #region Read (boolean) methods

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <returns>True if node found.</returns>
        public virtual bool Read(string label, ref bool value)
        {

            JsonData jsonNode = GetValueByName(GetTopNode(), label);
            if (jsonNode != null && jsonNode.IsBoolean == true)
            {
                value = (bool)jsonNode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <param name="defaultValue">Value set to value if label not found.</param>
        /// <returns>True if node found.</returns>
        public virtual bool ReadOut(string label, out bool value, bool defaultValue = false)
        {
            value = defaultValue;
            return Read(label, ref value);
        }

        #endregion Read (boolean) methods

        #region Read (string) methods
        public virtual bool Read(string label, ref string value)
        {
            JsonData jsonNode = null;
            // An empty label reads the current array element itself, for arrays of bare strings.
            // Outside array mode it returns false.
            if (string.IsNullOrEmpty(label)) {
                if (IsArrayMode == true) {
                    jsonNode = this._listEnumerator.Current as JsonData;
                }
            }
            else {
                jsonNode = GetValueByName(this.GetTopNode(), label);
            }

            if (jsonNode != null && jsonNode.IsString == true) {
                value = (string)jsonNode;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <param name="defaultValue">Value set to value if label not found.</param>
        /// <returns>True if node found.</returns>
        public virtual bool ReadOut(string label, out string value, string defaultValue = "")
        {
            value = defaultValue;
            return Read(label, ref value);
        }

        #endregion Read (string) methods

        #region Read (double) methods
        public virtual bool Read(string label, ref double value)
        {
            JsonData jsonNode = GetValueByName(GetTopNode(), label);
            // Only nodes flagged IsDouble are read, so int-typed nodes are rejected.
            if (jsonNode != null && jsonNode.IsDouble == true) {
                value = (double)jsonNode;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Read label value with given name
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        /// <param name="defaultValue">Value set to value if label not found.</param>
        /// <returns>True if node found.</returns>
        public virtual bool ReadOut(string label, out double value, double defaultValue = -1)
        {
            value = defaultValue;
            return Read(label, ref value);
        }

        #endregion Read (double) methods

        #region ReadNode (string) methods
        /// <summary>
        /// Read top node value
        /// </summary>
        /// <param name="label">Label name for searching.</param>
        /// <param name="value">Value of the node.</param>
        public virtual void ReadNode(string label, ref string value)
        {
            this.Read(label, ref value);
        }

        /// <summary>
        /// Read top node value
        /// </summary>
        /// <param name="label">Label name for searching. Not used but leaved for compartibility</param>
        /// <param name="value">Value of the node.</param>
        public virtual void ReadNode(string label, ref int value)
        {
            // The label is ignored and the top node itself is read, which in array mode is the
            // current element. This throws when nothing is open.
            JsonData jsonNode = this.GetTopNode();
            if (jsonNode.IsInt == true) {
                value = (int)jsonNode;
            }
        }


        #endregion ReadNode (string) methods

        #endregion DocumentBuilder Implementation

        private JsonData GetTopNode()
        {
            if (this._nodeStack.Count == 0)
                return null;

            JsonData node = this._nodeStack.Peek();
            // In array mode the current element stands in for the array. When the current element
            // is not a JsonData, the array itself is returned.
            if (node.IsArray && this._listEnumerator != null) {
                JsonData element = this._listEnumerator.Current as JsonData;
                if (element != null) {
                    return element;
                }
            }

            return node;
        }

        /// <summary>
        /// After OpenArray no enumerator is set, so reads see the whole array until BeginArray or
        /// BeginUnNamedArray is called.
        /// </summary>
        protected bool IsArrayMode
        {
            get
            {
                if (this._nodeStack.Count == 0)
                    return false;
                else
                    return (this._nodeStack.Peek().IsArray && this._listEnumerator != null);
            }
        }

        private static JsonData GetValueByName(JsonData jsonObject, string name)
        {
            // Only JSON objects are searched. Null nodes, arrays, scalars and null or empty names
            // give null.
            if (jsonObject != null && String.IsNullOrEmpty(name) == false && jsonObject.IsObject && jsonObject.Keys.Contains(name))
            {
                return jsonObject[name];
            }

            return null;
        }

        private static JsonData GetArrayByName(JsonData jsonObject, string key)
        {
            JsonData value = GetValueByName(jsonObject, key);
            if (value != null && value.IsArray) {
                return value;
            }

            return null;
        }

        protected bool IsEmpty
        {
            get
            {
                // True after Close or before anything has been opened.
                return this._nodeStack.Count == 0 && this._listEnumeratorStack.Count == 0 && this._listEnumerator == null;
            }
        }

        protected int StartRef
        {
            get
            {
                return this._startRef;
            }
        }



    }
}
