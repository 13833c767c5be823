/*
 * Static helpers shared across the program, grouped as debug breaks gated by the DEBUG switch,
 * GUID and MD5 string creation, dictionary copying, a table-driven Base64 decoder, key=value
 * config parsing, byte-size formatting, and scene hierarchy lookups. Apart from DEBUG, they hold
 * no state. FindChild, FindByPath and SetLayer work by recursing on themselves, and none of the
 * helpers call one another.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace JallaTor.Common
{
    /// <summary>
    /// 一些程序中常用的工具函数
    /// </summary>
    public static class SysUtil
    {
        /// <summary>
        /// When this is false, both DebugBreak and Assert do nothing.
        /// </summary>
        public static bool DEBUG = false;   // 是否以DEBUG版本运行
        /// <summary>
        /// 创建一个GUID
        /// </summary>
        /// <returns></returns>
        public static string CreateGUID()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");  // 不要横线
        }

        /// <summary>
        /// 让DEBUG打点
        /// </summary>
		public static void DebugBreak()
        {
            if (DEBUG)
                Debug.Break();
        }

        /// <summary>
        /// 断言
        /// </summary>
        /// <param name="val"></param>
        /// <param name="msg"></param>
		public static void Assert(bool val, string msg)
        {
            // A false condition is logged and pauses the editor only when DEBUG is set; otherwise
            // it passes silently, so this cannot serve as a runtime guard.
            if (DEBUG && !val)
            {
                Logger.LogMsg("assert failed:\n" + msg);
                Debug.Break();
            }
        }

        /// <summary>
        ///  Get MD5 for string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMD5Str(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // ASCII encoding turns every non-ASCII character into '?' before hashing, so such
            // strings hash the same as their '?' forms.
            byte[] data = md5.ComputeHash(Encoding.ASCII.GetBytes(str));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte hash becomes
                // 32 characters.
                sb.AppendFormat("{0:x2}", data[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 对字典进行深拷贝
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static Dictionary<T1, T2> CloneDictionary<T1, T2>(Dictionary<T1, T2> dic)
        {
            if (dic == null) return null;
            // The new dictionary uses the default key comparer, not the source's one.
            Dictionary<T1, T2> newDic = new Dictionary<T1, T2>();
            // Values are added as they are, so reference-type values stay shared with the source
            // dictionary.
            foreach (T1 key in dic.Keys)
                newDic.Add(key, dic[key]);
            return newDic;
        }

        /// <summary>
        /// Base64解码
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        public static string Base64Decode(string Message)
        {
            // Input must have a length that is a multiple of 4 and contain only letters, digits,
            // '+', '/' and '='; anything else throws ArgumentException.
            if ((Message.Length % 4) != 0)
            {
                throw new ArgumentException("不是正确的BASE64编码，请检查。", "Message");
            }
            if (!Regex.IsMatch(Message, "^[A-Z0-9/+=]*$", RegexOptions.IgnoreCase))
            {
                throw new ArgumentException("包含不正确的BASE64编码，请检查。", "Message");
            }
            // '=' sits at index 64 (0x40) in this table, and that value is what marks padding
            // below.
            string Code = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
            // Each 4-character group yields up to 3 bytes, for example "TWE=" gives indexes 19,
            // 22, 4, 64, so byte 0 is (19<<2)^(22>>4)=77 and byte 1 is (22<<4 truncated to
            // 96)^(4>>2)=97.
            int page = Message.Length / 4;
            System.Collections.ArrayList outMessage = new System.Collections.ArrayList(page * 3);
            char[] message = Message.ToCharArray();
            for (int i = 0; i < page; i++)
            {
                byte[] instr = new byte[4];
                instr[0] = (byte)Code.IndexOf(message[i * 4]);
                instr[1] = (byte)Code.IndexOf(message[i * 4 + 1]);
                instr[2] = (byte)Code.IndexOf(message[i * 4 + 2]);
                instr[3] = (byte)Code.IndexOf(message[i * 4 + 3]);
                byte[] outstr = new byte[3];
                outstr[0] = (byte)((instr[0] << 2) ^ ((instr[1] & 0x30) >> 4));
                if (instr[2] != 0x40)
                {
                    outstr[1] = (byte)((instr[1] << 4) ^ ((instr[2] & 0x3c) >> 2));
                }
                else
                {
                    outstr[2] = 0;
                }
                if (instr[3] != 0x40)
                {
                    outstr[2] = (byte)((instr[2] << 6) ^ instr[3]);
                }
                else
                {
                    outstr[2] = 0;
                }
                outMessage.Add(outstr[0]);
                // Padding positions emit no byte, so a group ending in "=" gives 2 bytes and one
                // ending in "==" gives 1.
                if (instr[2] != 0x40)
                    outMessage.Add(outstr[1]);
                if (instr[3] != 0x40)
                    outMessage.Add(outstr[2]);
            }
            byte[] outbyte = (byte[])outMessage.ToArray(Type.GetType("System.Byte"));
            // The bytes are turned into text with the runtime's default encoding, so the result
            // for non-ASCII bytes depends on that setting.
            return Encoding.Default.GetString(outbyte);
        }

        /// <summary>
        /// T不存在时添加后取之
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T GetComponent<T>(GameObject obj) where T : MonoBehaviour
        {
            // Unity's null comparison also treats a destroyed component as null, so a new one is
            // added in that case.
            T com = obj.GetComponent<T>();
            if (com != null)
                return com;
            return obj.AddComponent<T>();
        }

        /// <summary>
        /// 解析通用配置文件
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ParseConfigText(string text)
        {
            // Null or empty text returns null rather than an empty dictionary, so callers must
            // check for it.
            if (text == null || text == string.Empty)
                return null;
            Dictionary<string, string> conf = new Dictionary<string, string>();
            char[] cTrimChars = { ' ', '\n', '\t', '\r' };
            StringReader sr = new StringReader(text);
            string line = null;
            while ((line = sr.ReadLine()) != null)
            {
                string trimStr = line.Trim(cTrimChars);
                if (trimStr.StartsWith("#") || trimStr == string.Empty) continue;  // comment
                int pos = trimStr.IndexOf('=');
                if (pos < 0)
                    continue;
                // Each line splits at its first '=', keys are trimmed and uppercased, and a later
                // duplicate overwrites an earlier one, so "  Server = a=b " gives key SERVER with
                // value "a=b".
                string key = trimStr.Substring(0, pos).Trim().ToUpper();
                string val = trimStr.Substring(pos + 1).Trim(cTrimChars);
                if (conf.ContainsKey(key))
                    conf[key] = val;
                else
                    conf.Add(key, val);
            }
            return conf;
        }

        /// <summary>
        /// 返回 byte（Kb）转成的字符串
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public static string ConvertBytesToString(int byteCount)
        {
            // Any count under 1024, including zero or negative values, gives "1Kb"; 1536 gives
            // "1.50Kb" and 2097152 gives "2.00Mb", with the decimal separator of the current
            // culture.
            if (byteCount < 1024)
            {
                return "1Kb";
            }
            else if (byteCount < 1024 * 1024)
            {
                return (byteCount / 1024.0f).ToString("#0.00") + "Kb";
            }
            else
            {
                return (byteCount / 1024.0f / 1024.0f).ToString("#0.00") + "Mb";
            }
        }

        /// <summary>
        /// 寻找子对现
        /// </summary>
        /// <param name="root"></param>
        /// <param name="name"></param>
        /// <returns></returns>		
        public static Transform FindChild(Transform root, string name)
        {
            // This is a depth-first search that checks the root first and returns the first match;
            // childCount includes inactive children, so they are searched too.
            if (root.name == name)
                return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform trans = FindChild(root.GetChild(i), name);
                if (trans != null)
                    return trans;
            }
            return null;
        }


        public static GameObject FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            // GameObject.Find only finds active objects; on a miss, the parent path is resolved
            // recursively and its hierarchy is searched instead.
            GameObject obj = GameObject.Find(path);
            if (obj == null)
            {
                string parentPath = System.IO.Path.GetDirectoryName(path);
                string name = path.Substring(parentPath.Length + 1);

                // A single-segment path has no parent to search through, so a miss there returns
                // null.
                if (string.IsNullOrEmpty(parentPath))
                {
                    return null;
                }
                else
                {
                    GameObject parentObj = FindByPath(parentPath);
                    if (parentObj != null)
                    {
                        // Passing true includes inactive objects, and the result covers the parent
                        // itself and all of its descendants, not just its direct children.
                        Transform[] transforms = parentObj.GetComponentsInChildren<Transform>(true);
                        foreach (Transform child in transforms)
                        {
                            if (child.name.Equals(name))
                            {
                                return child.gameObject;
                            }
                        }
                    }

                    return null;
                }
            }
            else
            {
                return obj;
            }
        }

        /// <summary>
        /// Sets the layer on the whole hierarchy below go, including inactive children.
        /// </summary>
        public static void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            var t = go.transform;
            for (int i = 0, imax = t.childCount; i < imax; ++i)
            {
                var child = t.GetChild(i);
                SetLayer(child.gameObject, layer);
            }
        }
    }
}
