/*
 * Holds one value of any kind so it survives JSON saving: T tells which kind, and I, F, S or O
 * holds it. Things and commands keep only their ID, and Get looks them up again through ThingMgr
 * or CommandMgr.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo
{
	/// <summary>
	/// A saveable parameter: things and commands are kept by ID and found again on read.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ExParam
	{
		public enum ParamType
		{
			NULL,
			INT,
			FLOAT,
			STRING,
			BOOL,
			THING,
			CMD,
			OTHER
		}

		[JsonProperty]
		public ParamType T;
		[JsonProperty]
		public int I;
		[JsonProperty]
		public float F;
		[JsonProperty]
		public string S;
		[JsonProperty]
		public object O;

		public static ExParam Create(object v)
		{
			var p = new ExParam();
			p.Set(v);
			return p;
		}

		public ParamType GetT()
		{
			return T;
		}

		public void Set(object v)
		{
			O = null;
			S = null;
			if (v == null) T = ParamType.NULL;
			else if (v is int) { T = ParamType.INT; I = (int)v; }
			else if (v is float) { T = ParamType.FLOAT; F = (float)v; }
			else if (v is bool) { T = ParamType.BOOL; I = (bool)v ? 1 : 0; }
			else if (v is string) { T = ParamType.STRING; S = (string)v; }
			else if (v is Thing) { T = ParamType.THING; I = ((Thing)v).ID; }
			else if (v is Command) { T = ParamType.CMD; I = ((Command)v).ID; }
			else { T = ParamType.OTHER; O = v; }
		}

		public object Get()
		{
			switch (T)
			{
				case ParamType.INT: return I;
				case ParamType.FLOAT: return F;
				case ParamType.BOOL: return I != 0;
				case ParamType.STRING: return S;
				case ParamType.THING: return ThingMgr.Instance.FindThingByID(I);
				case ParamType.CMD: return CommandMgr.Instance.FindCommandByID(I);
				case ParamType.OTHER: return O;
			}
			return null;
		}

		public T1 Get<T1>()
		{
			object v = Get();
			if (v == null) return default(T1);
			if (v is T1) return (T1)v;
			// A JToken, which is how an OTHER value comes back from a save, is converted; other
			// mismatches go through Convert.ChangeType, so INT 3 read as float gives 3f.
			if (v is JToken) return ((JToken)v).ToObject<T1>();
			return (T1)Convert.ChangeType(v, typeof(T1));
		}

		/// <summary>
		/// A value of another type comes back from a save as JSON and is converted here.
		/// </summary>
		public T1 GetOtherValue<T1>()
		{
			if (O == null) return default(T1);
			if (O is T1) return (T1)O;
			// The converted value replaces O, so later calls succeed on the direct cast.
			O = JToken.FromObject(O).ToObject<T1>();
			return (T1)O;
		}
	}
}
