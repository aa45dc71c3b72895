// Stand-in for XLua: the attributes that mark types for Lua, and a Lua environment that hands on to the
// MoonSharp interpreter (C# objects reach Lua as MoonSharp user data).
using System;
using MoonSharp.Interpreter;

namespace XLua
{
    public enum GenFlag
    {
        No = 0,
        GCOptimize = 1,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Property | AttributeTargets.Field)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public GenFlag Flag;

        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
            Flag = flag;
        }
    }

    public class LuaTable
    {
        internal readonly Table table;

        internal LuaTable(Table t)
        {
            table = t;
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            table.Set(DynValue.FromObject(table.OwnerScript, key), DynValue.FromObject(table.OwnerScript, value is LuaTable lt ? lt.table : (object)value));
        }

        public TValue Get<TKey, TValue>(TKey key)
        {
            DynValue v = table.Get(DynValue.FromObject(table.OwnerScript, key));
            if (typeof(TValue) == typeof(LuaTable))
                return v.Type == DataType.Table ? (TValue)(object)new LuaTable(v.Table) : default(TValue);
            return v.IsNil() ? default(TValue) : v.ToObject<TValue>();
        }

        public TValue Get<TValue>(string key)
        {
            return Get<string, TValue>(key);
        }

        public void SetMetaTable(LuaTable meta)
        {
            table.MetaTable = meta.table;
        }
    }

    public class LuaEnv : IDisposable
    {
        readonly Script script;

        public LuaEnv()
        {
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            script = new Script(CoreModules.Preset_SoftSandbox);
            Global = new LuaTable(script.Globals);
        }

        public LuaTable Global { get; private set; }

        public LuaTable NewTable()
        {
            return new LuaTable(new Table(script));
        }

        /// <summary>Runs a chunk, with env as its globals when given; returns the chunk's results.</summary>
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            DynValue r = script.DoString(chunk, env == null ? null : env.table, chunkName);
            if (r.Type == DataType.Tuple)
                return Array.ConvertAll(r.Tuple, v => v.ToObject());
            return r.IsVoid() ? new object[0] : new object[] { r.ToObject() };
        }

        public void Tick()
        {
        }

        /// <summary>
        /// Frees nothing here, unlike XLua, whose Dispose closes the Lua state.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
