/*
 * Each method passes its text to Unity's log, formatting it only when arguments are given; Log
 * also puts the level in brackets before it.
 */
using ObnoVo;
using UnityEngine;

/// <summary>
/// The game's log: errors, warnings, debug lines and levelled lines, written through Debug.
/// </summary>
public static class KLog
{
    static string Format(string msg, object[] args)
    {
        // Without arguments the text is used as it stands, so braces in it need no escaping; with
        // arguments, braces must follow string.Format's rules.
        if (args == null || args.Length == 0) return msg;
        return string.Format(msg, args);
    }

    public static void Err(string msg, params object[] args)
    {
        Debug.LogError(Format(msg, args));
    }

    public static void Warn(string msg, params object[] args)
    {
        Debug.LogWarning(Format(msg, args));
    }

    public static void Dbg(string msg, params object[] args)
    {
        Debug.Log(Format(msg, args));
    }

    public static void Log(KLogLevel level, string msg, params object[] args)
    {
        Debug.Log(string.Format("[{0}] {1}", level, Format(msg, args)));
    }
}
