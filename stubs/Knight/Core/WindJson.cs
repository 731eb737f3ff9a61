// Replacement for the Knight framework: a small JSON parser, node tree, object mapper and writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Knight.Core.WindJson
{
    /// <summary>
    /// One JSON value: null, bool, number, string, array or object.
    /// </summary>
    public class JsonNode
    {
        internal enum Kind { Null, Bool, Number, String, Array, Object }

        internal Kind mKind;
        internal string mText;
        internal List<JsonNode> mItems;
        internal List<string> mKeys;
        internal Dictionary<string, JsonNode> mFields;

        internal JsonNode(Kind sKind, string sText = null)
        {
            mKind = sKind;
            mText = sText;
            if (sKind == Kind.Array)
            {
                mItems = new List<JsonNode>();
            }
            else if (sKind == Kind.Object)
            {
                mKeys = new List<string>();
                mFields = new Dictionary<string, JsonNode>();
            }
        }

        public JsonNode this[int nIndex]
        {
            get { return mItems != null && nIndex >= 0 && nIndex < mItems.Count ? mItems[nIndex] : null; }
        }

        public JsonNode this[string sKey]
        {
            get
            {
                JsonNode rNode = null;
                if (mFields != null && sKey != null)
                {
                    mFields.TryGetValue(sKey, out rNode);
                }
                return rNode;
            }
        }

        public int Count
        {
            get { return mItems != null ? mItems.Count : (mKeys != null ? mKeys.Count : 0); }
        }

        internal IList<string> Keys
        {
            get { return mKeys; }
        }

        internal bool IsNull
        {
            get { return mKind == Kind.Null; }
        }

        public string AsString
        {
            get { return mKind == Kind.Null ? null : (mText ?? ToString()); }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public int AsInt
        {
            get { return (int)AsLong; }
        }

        public bool AsBool
        {
            get
            {
                if (mKind == Kind.Number)
                {
                    return AsDouble != 0;
                }
                return mText != null && mText.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        internal double AsDouble
        {
            get
            {
                double fValue;
                if (mKind == Kind.Bool)
                {
                    return mText == "true" ? 1 : 0;
                }
                return mText != null && double.TryParse(mText, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue) ? fValue : 0;
            }
        }

        internal long AsLong
        {
            get
            {
                long nValue;
                if (mText != null && long.TryParse(mText, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
                {
                    return nValue;
                }
                return (long)AsDouble;
            }
        }

        public T ToObject<T>()
        {
            return (T)ToObject(typeof(T));
        }

        public object ToObject(Type rType)
        {
            return JsonMapper.Convert(this, rType, null);
        }

        /// <summary>
        /// The elements of this array as a list (empty for a null node).
        /// </summary>
        public List<T> ToList<T>()
        {
            return (List<T>)JsonMapper.Convert(mKind == Kind.Null ? new JsonNode(Kind.Array) : this, typeof(List<T>), null);
        }

        public T[] ToArray<T>()
        {
            return (T[])JsonMapper.Convert(mKind == Kind.Null ? new JsonNode(Kind.Array) : this, typeof(T[]), null);
        }

        public override string ToString()
        {
            StringBuilder rBuilder = new StringBuilder();
            Write(rBuilder);
            return rBuilder.ToString();
        }

        internal void Write(StringBuilder rBuilder)
        {
            switch (mKind)
            {
                case Kind.Null: rBuilder.Append("null"); break;
                case Kind.String: JsonParser.WriteString(rBuilder, mText); break;
                case Kind.Array:
                    rBuilder.Append('[');
                    for (int i = 0; i < mItems.Count; i++)
                    {
                        rBuilder.Append(i > 0 ? "," : "");
                        mItems[i].Write(rBuilder);
                    }
                    rBuilder.Append(']');
                    break;
                case Kind.Object:
                    rBuilder.Append('{');
                    for (int i = 0; i < mKeys.Count; i++)
                    {
                        rBuilder.Append(i > 0 ? "," : "");
                        JsonParser.WriteString(rBuilder, mKeys[i]);
                        rBuilder.Append(':');
                        mFields[mKeys[i]].Write(rBuilder);
                    }
                    rBuilder.Append('}');
                    break;
                default: rBuilder.Append(mText); break;
            }
        }
    }

    /// <summary>
    /// Parses JSON text into JsonNodes and writes objects back to JSON text.
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// Null or empty text gives a null node; malformed text throws a FormatException.
        /// </summary>
        public static JsonNode Parse(string sText)
        {
            if (string.IsNullOrWhiteSpace(sText))
            {
                return new JsonNode(JsonNode.Kind.Null);
            }
            int nPos = 0;
            JsonNode rNode = ParseValue(sText, ref nPos);
            SkipSpace(sText, ref nPos);
            if (nPos < sText.Length)
            {
                throw Error(sText, nPos);
            }
            return rNode;
        }

        /// <summary>
        /// Writes public fields and read/write properties of objects, lists, arrays and dictionaries.
        /// </summary>
        public static string ToJson(object rObj)
        {
            StringBuilder rBuilder = new StringBuilder();
            WriteValue(rBuilder, rObj);
            return rBuilder.ToString();
        }

        private static FormatException Error(string sText, int nPos)
        {
            return new FormatException("Bad JSON at " + nPos + ": " + sText.Substring(nPos, Math.Min(20, sText.Length - nPos)));
        }

        private static void SkipSpace(string sText, ref int nPos)
        {
            while (nPos < sText.Length && char.IsWhiteSpace(sText[nPos]))
            {
                nPos++;
            }
        }

        private static JsonNode ParseValue(string sText, ref int nPos)
        {
            SkipSpace(sText, ref nPos);
            if (nPos >= sText.Length)
            {
                throw Error(sText, nPos);
            }
            char sChar = sText[nPos];
            if (sChar == '{')
            {
                JsonNode rObj = new JsonNode(JsonNode.Kind.Object);
                nPos++;
                SkipSpace(sText, ref nPos);
                if (nPos < sText.Length && sText[nPos] == '}')
                {
                    nPos++;
                    return rObj;
                }
                while (true)
                {
                    SkipSpace(sText, ref nPos);
                    if (nPos >= sText.Length || sText[nPos] != '"')
                    {
                        throw Error(sText, nPos);
                    }
                    string sKey = ParseString(sText, ref nPos);
                    SkipSpace(sText, ref nPos);
                    Expect(sText, ref nPos, ':');
                    JsonNode rValue = ParseValue(sText, ref nPos);
                    if (!rObj.mFields.ContainsKey(sKey))
                    {
                        rObj.mKeys.Add(sKey);
                    }
                    rObj.mFields[sKey] = rValue;
                    SkipSpace(sText, ref nPos);
                    if (nPos < sText.Length && sText[nPos] == ',')
                    {
                        nPos++;
                        continue;
                    }
                    Expect(sText, ref nPos, '}');
                    return rObj;
                }
            }
            if (sChar == '[')
            {
                JsonNode rArr = new JsonNode(JsonNode.Kind.Array);
                nPos++;
                SkipSpace(sText, ref nPos);
                if (nPos < sText.Length && sText[nPos] == ']')
                {
                    nPos++;
                    return rArr;
                }
                while (true)
                {
                    rArr.mItems.Add(ParseValue(sText, ref nPos));
                    SkipSpace(sText, ref nPos);
                    if (nPos < sText.Length && sText[nPos] == ',')
                    {
                        nPos++;
                        continue;
                    }
                    Expect(sText, ref nPos, ']');
                    return rArr;
                }
            }
            if (sChar == '"')
            {
                return new JsonNode(JsonNode.Kind.String, ParseString(sText, ref nPos));
            }
            int nStart = nPos;
            while (nPos < sText.Length && (char.IsLetterOrDigit(sText[nPos]) || sText[nPos] == '-' || sText[nPos] == '+' || sText[nPos] == '.'))
            {
                nPos++;
            }
            string sWord = sText.Substring(nStart, nPos - nStart);
            double fNumber;
            if (sWord == "true" || sWord == "false")
            {
                return new JsonNode(JsonNode.Kind.Bool, sWord);
            }
            if (sWord == "null")
            {
                return new JsonNode(JsonNode.Kind.Null);
            }
            if (sWord.Length > 0 && double.TryParse(sWord, NumberStyles.Float, CultureInfo.InvariantCulture, out fNumber))
            {
                return new JsonNode(JsonNode.Kind.Number, sWord);
            }
            throw Error(sText, nStart);
        }

        private static void Expect(string sText, ref int nPos, char sWanted)
        {
            if (nPos >= sText.Length || sText[nPos] != sWanted)
            {
                throw Error(sText, nPos);
            }
            nPos++;
        }

        private static string ParseString(string sText, ref int nPos)
        {
            StringBuilder rBuilder = new StringBuilder();
            nPos++;
            while (nPos < sText.Length)
            {
                char sChar = sText[nPos++];
                if (sChar == '"')
                {
                    return rBuilder.ToString();
                }
                if (sChar != '\\')
                {
                    rBuilder.Append(sChar);
                    continue;
                }
                if (nPos >= sText.Length)
                {
                    break;
                }
                char sEscape = sText[nPos++];
                switch (sEscape)
                {
                    case 'n': rBuilder.Append('\n'); break;
                    case 't': rBuilder.Append('\t'); break;
                    case 'r': rBuilder.Append('\r'); break;
                    case 'b': rBuilder.Append('\b'); break;
                    case 'f': rBuilder.Append('\f'); break;
                    case 'u':
                        if (nPos + 4 > sText.Length)
                        {
                            throw Error(sText, nPos);
                        }
                        rBuilder.Append((char)int.Parse(sText.Substring(nPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        nPos += 4;
                        break;
                    default: rBuilder.Append(sEscape); break;
                }
            }
            throw Error(sText, Math.Min(nPos, sText.Length - 1));
        }

        internal static void WriteString(StringBuilder rBuilder, string sText)
        {
            rBuilder.Append('"');
            foreach (char sChar in sText)
            {
                switch (sChar)
                {
                    case '"': rBuilder.Append("\\\""); break;
                    case '\\': rBuilder.Append("\\\\"); break;
                    case '\n': rBuilder.Append("\\n"); break;
                    case '\r': rBuilder.Append("\\r"); break;
                    case '\t': rBuilder.Append("\\t"); break;
                    default:
                        if (sChar < ' ')
                        {
                            rBuilder.Append("\\u").Append(((int)sChar).ToString("x4"));
                        }
                        else
                        {
                            rBuilder.Append(sChar);
                        }
                        break;
                }
            }
            rBuilder.Append('"');
        }

        private static void WriteValue(StringBuilder rBuilder, object rObj)
        {
            if (rObj == null)
            {
                rBuilder.Append("null");
            }
            else if (rObj is string sText)
            {
                WriteString(rBuilder, sText);
            }
            else if (rObj is char sOneChar)
            {
                WriteString(rBuilder, sOneChar.ToString());
            }
            else if (rObj is bool bValue)
            {
                rBuilder.Append(bValue ? "true" : "false");
            }
            else if (rObj is Enum)
            {
                rBuilder.Append(Convert.ToInt64(rObj, CultureInfo.InvariantCulture));
            }
            else if (rObj is float fSingle)
            {
                rBuilder.Append(fSingle.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (rObj is double fDouble)
            {
                rBuilder.Append(fDouble.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (rObj.GetType().IsPrimitive || rObj is decimal)
            {
                rBuilder.Append(Convert.ToString(rObj, CultureInfo.InvariantCulture));
            }
            else if (rObj is JsonNode rNode)
            {
                rNode.Write(rBuilder);
            }
            else if (rObj is IDictionary rDict)
            {
                rBuilder.Append('{');
                bool bFirst = true;
                foreach (DictionaryEntry rEntry in rDict)
                {
                    rBuilder.Append(bFirst ? "" : ",");
                    bFirst = false;
                    WriteString(rBuilder, Convert.ToString(rEntry.Key, CultureInfo.InvariantCulture));
                    rBuilder.Append(':');
                    WriteValue(rBuilder, rEntry.Value);
                }
                rBuilder.Append('}');
            }
            else if (rObj is IEnumerable rList)
            {
                rBuilder.Append('[');
                bool bFirst = true;
                foreach (object rItem in rList)
                {
                    rBuilder.Append(bFirst ? "" : ",");
                    bFirst = false;
                    WriteValue(rBuilder, rItem);
                }
                rBuilder.Append(']');
            }
            else
            {
                rBuilder.Append('{');
                bool bFirst = true;
                foreach (MemberInfo rMember in JsonMapper.Members(rObj.GetType()))
                {
                    rBuilder.Append(bFirst ? "" : ",");
                    bFirst = false;
                    WriteString(rBuilder, rMember.Name);
                    rBuilder.Append(':');
                    WriteValue(rBuilder, rMember is FieldInfo rField ? rField.GetValue(rObj) : ((PropertyInfo)rMember).GetValue(rObj));
                }
                rBuilder.Append('}');
            }
        }
    }

    /// <summary>
    /// Maps JsonNodes onto .NET values: primitives, enums, strings, arrays, lists, objects and structs.
    /// </summary>
    internal static class JsonMapper
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// Public instance fields and public read/write, non-indexer properties, in declaration order.
        /// </summary>
        internal static List<MemberInfo> Members(Type rType)
        {
            List<MemberInfo> rMembers = new List<MemberInfo>();
            foreach (FieldInfo rField in rType.GetFields(Flags))
            {
                if (!rField.IsInitOnly && !rField.IsLiteral)
                {
                    rMembers.Add(rField);
                }
            }
            foreach (PropertyInfo rProp in rType.GetProperties(Flags))
            {
                if (rProp.GetMethod != null && rProp.GetMethod.IsPublic && rProp.SetMethod != null && rProp.SetMethod.IsPublic && rProp.GetIndexParameters().Length == 0)
                {
                    rMembers.Add(rProp);
                }
            }
            return rMembers;
        }

        /// <summary>
        /// Finds a public field or writable property by name (exact first, then ignoring case).
        /// </summary>
        internal static MemberInfo FindMember(Type rType, string sName)
        {
            MemberInfo rFound = null;
            foreach (MemberInfo rMember in Members(rType))
            {
                if (rMember.Name == sName)
                {
                    return rMember;
                }
                if (rFound == null && string.Equals(rMember.Name, sName, StringComparison.OrdinalIgnoreCase))
                {
                    rFound = rMember;
                }
            }
            return rFound;
        }

        internal static Type MemberType(MemberInfo rMember)
        {
            return rMember is FieldInfo rField ? rField.FieldType : ((PropertyInfo)rMember).PropertyType;
        }

        internal static void SetMember(object rTarget, MemberInfo rMember, object rValue)
        {
            if (rMember is FieldInfo rField)
            {
                rField.SetValue(rTarget, rValue);
            }
            else
            {
                ((PropertyInfo)rMember).SetValue(rTarget, rValue);
            }
        }

        /// <summary>
        /// Sets every member named in an object node onto rTarget; rResolver (may be null) turns
        /// strings into UnityEngine.Object references.
        /// </summary>
        internal static void Fill(object rTarget, JsonNode rNode, Func<string, Type, object> rResolver)
        {
            if (rNode == null || rNode.mKind != JsonNode.Kind.Object)
            {
                return;
            }
            Type rType = rTarget.GetType();
            foreach (string sKey in rNode.mKeys)
            {
                MemberInfo rMember = FindMember(rType, sKey);
                if (rMember != null)
                {
                    SetMember(rTarget, rMember, Convert(rNode.mFields[sKey], MemberType(rMember), rResolver));
                }
            }
        }

        internal static object Convert(JsonNode rNode, Type rType, Func<string, Type, object> rResolver)
        {
            Type rUnder = Nullable.GetUnderlyingType(rType);
            if (rNode == null || rNode.mKind == JsonNode.Kind.Null)
            {
                return rType.IsValueType && rUnder == null ? Activator.CreateInstance(rType) : null;
            }
            rType = rUnder ?? rType;
            if (rType == typeof(string))
            {
                return rNode.AsString;
            }
            if (rType == typeof(object))
            {
                return rNode;
            }
            if (rType.IsEnum)
            {
                return rNode.mKind == JsonNode.Kind.String ? Enum.Parse(rType, rNode.mText, true) : Enum.ToObject(rType, rNode.AsLong);
            }
            if (rType == typeof(bool))
            {
                return rNode.AsBool;
            }
            if (rType == typeof(float) || rType == typeof(double) || rType == typeof(decimal))
            {
                return System.Convert.ChangeType(rNode.AsDouble, rType, CultureInfo.InvariantCulture);
            }
            if (rType == typeof(ulong))
            {
                ulong nValue;
                return ulong.TryParse(rNode.mText, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : (ulong)rNode.AsDouble;
            }
            if (rType.IsPrimitive)
            {
                return System.Convert.ChangeType(rNode.AsLong, rType, CultureInfo.InvariantCulture);
            }
            if (rNode.mKind == JsonNode.Kind.String && rResolver != null && typeof(UnityEngine.Object).IsAssignableFrom(rType))
            {
                return rResolver(rNode.mText, rType);
            }
            if (rType.IsArray)
            {
                Type rElem = rType.GetElementType();
                int nCount = rNode.mItems != null ? rNode.mItems.Count : 0;
                Array rArray = Array.CreateInstance(rElem, nCount);
                for (int i = 0; i < nCount; i++)
                {
                    rArray.SetValue(Convert(rNode[i], rElem, rResolver), i);
                }
                return rArray;
            }
            Type rListElem = ListElement(rType);
            if (rListElem != null)
            {
                IList rList = (IList)Create(rType);
                for (int i = 0; rNode.mItems != null && i < rNode.mItems.Count; i++)
                {
                    rList.Add(Convert(rNode[i], rListElem, rResolver));
                }
                return rList;
            }
            if (rNode.mKind != JsonNode.Kind.Object)
            {
                return null;
            }
            object rObj = Create(rType);
            Fill(rObj, rNode, rResolver);
            return rObj;
        }

        /// <summary>
        /// The element type when rType is List&lt;T&gt; or derives from it, else null.
        /// </summary>
        internal static Type ListElement(Type rType)
        {
            for (Type rBase = rType; rBase != null; rBase = rBase.BaseType)
            {
                if (rBase.IsGenericType && rBase.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return rBase.GetGenericArguments()[0];
                }
            }
            return null;
        }

        /// <summary>
        /// A new instance through the parameterless constructor, else the one with fewest parameters
        /// given their defaults (an empty array for params).
        /// </summary>
        internal static object Create(Type rType)
        {
            if (rType.IsValueType || rType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(rType, true);
            }
            ConstructorInfo rBest = null;
            foreach (ConstructorInfo rCtor in rType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (rBest == null || rCtor.GetParameters().Length < rBest.GetParameters().Length)
                {
                    rBest = rCtor;
                }
            }
            ParameterInfo[] rParams = rBest.GetParameters();
            object[] rValues = new object[rParams.Length];
            for (int i = 0; i < rParams.Length; i++)
            {
                Type rParamType = rParams[i].ParameterType;
                rValues[i] = rParams[i].HasDefaultValue ? rParams[i].DefaultValue
                    : rParamType.IsArray ? Array.CreateInstance(rParamType.GetElementType(), 0)
                    : rParamType.IsValueType ? Activator.CreateInstance(rParamType) : null;
            }
            return rBest.Invoke(rValues);
        }
    }
}
