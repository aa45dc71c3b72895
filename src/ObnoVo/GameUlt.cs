using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Small helpers shared by the game: def inheritance, text formats and colours.
	/// </summary>
	public static class GameUlt
	{
		/// <summary>
		/// Words that names and texts may not contain. No list ships with the game, so it is empty.
		/// </summary>
		public static List<string> SensitiveWords = new List<string>();

		/// <summary>
		/// A text's hash that is the same in every run (the runtime's string hash changes per process),
		/// for the seeds that must give the same roll for the same text.
		/// </summary>
		public static int SeedOf(string text)
		{
			uint hash = 2166136261;
			foreach (char c in text)
				hash = (hash ^ c) * 16777619;
			return (int)hash;
		}

		private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Fills every field or property of child that is left unset (null, int.MinValue, also as an
		/// enum, or float.MinValue) with the parent's value, except the names in ignore; nested defs set
		/// on both are merged the same way, and dictionaries take the parent's missing keys. Returns child.
		/// </summary>
		public static T InheritClass<T>(T child, T parent, ICollection<string> ignore = null)
		{
			Inherit(child, parent, ignore);
			return child;
		}

		private static void Inherit(object child, object parent, ICollection<string> ignore)
		{
			if (child == null || parent == null || !child.GetType().IsAssignableFrom(parent.GetType()) && !parent.GetType().IsAssignableFrom(child.GetType()))
				return;
			Type shared = child.GetType().IsAssignableFrom(parent.GetType()) ? child.GetType() : parent.GetType();
			foreach (FieldInfo f in shared.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.IsInitOnly || (ignore != null && ignore.Contains(f.Name)))
					continue;
				object cv = f.GetValue(child);
				object pv = f.GetValue(parent);
				if (IsUnset(cv))
					f.SetValue(child, pv);
				else if (IsNestedDef(f.FieldType) && pv != null && cv != pv)
					Inherit(cv, pv, null);
				else if (cv is System.Collections.IDictionary cd && pv is System.Collections.IDictionary pd && cv != pv)
				{
					foreach (System.Collections.DictionaryEntry e in pd)
					{
						if (!cd.Contains(e.Key))
							cd[e.Key] = e.Value;
					}
				}
			}
			foreach (PropertyInfo p in shared.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || (ignore != null && ignore.Contains(p.Name)))
					continue;
				if (IsUnset(p.GetValue(child)))
					p.SetValue(child, p.GetValue(parent));
			}
		}

		private static bool IsNestedDef(Type t)
		{
			return t.IsClass && t != typeof(string) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		private static bool IsUnset(object v)
		{
			if (v == null)
				return true;
			if (v is int)
				return (int)v == int.MinValue;
			if (v is float)
				return (float)v == float.MinValue;
			if (v is Enum)
				return Convert.ToInt64(v) == int.MinValue;
			return false;
		}

		/// <summary>
		/// Copies every [JsonProperty] member of type from one object to another.
		/// </summary>
		public static void CopyJsonProperty(Type type, object from, object to)
		{
			if (from == null || to == null)
				return;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute), true))
						f.SetValue(to, f.GetValue(from));
				}
				foreach (PropertyInfo p in t.GetProperties(AllInstance | BindingFlags.DeclaredOnly))
				{
					if (p.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute), true) && p.CanRead && p.CanWrite)
						p.SetValue(to, p.GetValue(from));
				}
			}
		}

		/// <summary>
		/// Sets the string fields and properties of obj named by the attributes of text.
		/// </summary>
		public static void FillText<T>(T obj, XmlText text)
		{
			if (obj == null || text == null || text.Values == null)
				return;
			Type type = obj.GetType();
			foreach (System.Xml.XmlAttribute a in text.Values)
			{
				FieldInfo f = type.GetField(a.Name, BindingFlags.Instance | BindingFlags.Public);
				if (f != null && f.FieldType == typeof(string))
				{
					f.SetValue(obj, a.Value);
					continue;
				}
				PropertyInfo p = type.GetProperty(a.Name, BindingFlags.Instance | BindingFlags.Public);
				if (p != null && p.CanWrite && p.PropertyType == typeof(string))
					p.SetValue(obj, a.Value);
			}
		}

		/// <summary>
		/// True when text holds a sensitive word.
		/// </summary>
		public static bool WordCheck(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			foreach (string w in SensitiveWords)
			{
				if (!string.IsNullOrEmpty(w) && text.Contains(w))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A rate as a percentage: 0.355 gives "35.5%".
		/// </summary>
		public static string GetRateString(float rate)
		{
			return (rate * 100f).ToString("0.#", CultureInfo.InvariantCulture) + "%";
		}

		/// <summary>
		/// Game seconds as days and hours (a day is World.DaySecond, 24 hours).
		/// </summary>
		public static string Second2String(float second)
		{
			if (second < 0f)
				second = 0f;
			int days = (int)(second / World.DaySecond);
			int hours = (int)(second % World.DaySecond / World.DaySecond * 24f);
			if (days > 0)
				return string.Format(TFMgr.Get("{0}天{1}时"), days, hours);
			return string.Format(TFMgr.Get("{0}时"), hours);
		}

		/// <summary>
		/// A signed number: 3 gives "+3", -2 gives "-2", 0 gives "0".
		/// </summary>
		public static string GetPlusFlagString(float v)
		{
			string s = v.ToString("0.##", CultureInfo.InvariantCulture);
			return v > 0f ? "+" + s : s;
		}

		/// <summary>
		/// "#RRGGBB" or "#RRGGBBAA" (the # is optional) as a colour.
		/// </summary>
		public static Color HtmlString2Color(string html)
		{
			string s = (html ?? string.Empty).Trim().TrimStart('#');
			if (s.Length != 6 && s.Length != 8)
				return Color.white;
			float r = Convert.ToInt32(s.Substring(0, 2), 16) / 255f;
			float g = Convert.ToInt32(s.Substring(2, 2), 16) / 255f;
			float b = Convert.ToInt32(s.Substring(4, 2), 16) / 255f;
			float a = s.Length == 8 ? Convert.ToInt32(s.Substring(6, 2), 16) / 255f : 1f;
			return new Color(r, g, b, a);
		}

		/// <summary>
		/// A colour as "RRGGBB".
		/// </summary>
		public static string Color2HtmlString(this Color c)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
		}

		private static int ToByte(float v)
		{
			return Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);
		}

		private const string SmallDigits = "一二三四五六七八九十百千";
		private const string BigDigits = "壹贰叁肆伍陆柒捌玖拾佰仟";

		/// <summary>
		/// A number in the formal Chinese digits: 3 gives 叁, 12 gives 拾贰.
		/// </summary>
		public static string Num2BigString(this int num)
		{
			char[] s = Num2Chinese(num).ToCharArray();
			for (int i = 0; i < s.Length; i++)
			{
				int k = SmallDigits.IndexOf(s[i]);
				if (k >= 0)
					s[i] = BigDigits[k];
			}
			return new string(s);
		}

		private static readonly string[] ChineseDigits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
		private static readonly string[] ChineseUnits = { "", "十", "百", "千" };

		/// <summary>
		/// A number in Chinese digits: 1 gives 一, 12 gives 十二, 105 gives 一百零五.
		/// </summary>
		public static string Num2Chinese(int num)
		{
			if (num == 0)
				return ChineseDigits[0];
			if (num < 0)
				return "负" + Num2Chinese(-num);
			if (num >= 10000)
				return Num2Chinese(num / 10000) + "万" + (num % 10000 == 0 ? "" : (num % 10000 < 1000 ? "零" : "") + Num2Chinese(num % 10000));
			string s = string.Empty;
			string digits = num.ToString();
			bool zero = false;
			for (int i = 0; i < digits.Length; i++)
			{
				int d = digits[i] - '0';
				int unit = digits.Length - 1 - i;
				if (d == 0)
				{
					zero = true;
					continue;
				}
				if (zero)
					s += ChineseDigits[0];
				zero = false;
				if (!(d == 1 && unit == 1 && i == 0))
					s += ChineseDigits[d];
				s += ChineseUnits[unit];
			}
			return s;
		}
	}
}
