/*
 * Wraps a single lazily created NLog logger in static helpers for six levels: Trace, Debug, Info,
 * Warn, Error and Fatal. Each level has the same five overloads: a single value, a conditional
 * value, a value followed by extra items, "method|text" strings, and "method|json" for objects.
 * Every overload ends in the single-value form. That form sets a console colour, logs primitives
 * as they are and other values as JSON, and resets the colour in a finally block.
 */
using Newtonsoft.Json;
using NLog;

namespace Watermarker.Helpers;

public static class LoggerHelper
{
    /// <summary>
    /// The logger is created on the first access to Default and reused afterwards.
    /// </summary>
    private static readonly Lazy<ILogger> lazyLogger = new(LogManager.GetCurrentClassLogger);

    public static ILogger Default => lazyLogger.Value;

    /// <summary>
    /// Is the value a primitive?
    /// where enum | string | decimal
    /// are considered primitive
    /// </summary>
    public static bool IsPrimitive<T>(this T value)
    {
        // A null value counts as non-primitive, so the level methods serialize it, and Newtonsoft
        // turns null into the text "null".
        if (value == null) return false;
        var type = value.GetType();
        // Checks the runtime type, so a boxed int passed as object still counts. String and
        // decimal are added because Type.IsPrimitive excludes them, while types such as DateTime
        // are logged as JSON.
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
    }

    #region override Trace
    /// <summary>
    /// Trace tracking messages
    /// </summary>
    public static void Trace<T>(T value)
    {
        // The finally block restores the colour even when serialization or logging throws.
        Console.ForegroundColor = ConsoleColor.DarkGray;
        try
        {
            // Primitives go to the logger unchanged, and everything else becomes a JSON string
            // first.
            if (value.IsPrimitive()) Default.Trace(value);
            else Default.Trace(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }

    /// <summary>
    /// Logs nothing when the condition is false; the value is still evaluated by the caller.
    /// </summary>
    public static void Trace<T>(bool condition, T value)
    {
        if (condition) Trace(value);
    }

    /// <summary>
    /// Logs the value, then each item as its own separate entry, in order.
    /// </summary>
    public static void Trace<T>(T value, params object[] items)
    {
        Trace(value);
        foreach (var item in items) Trace(item);
    }

    public static void Trace(string method, string value, params string[] items)
    {
        // Each string becomes its own entry prefixed with the method; with method "Load", value
        // "ok" and items ["done"], it writes "Load|ok" and then "Load|done".
        Trace($"{method}|{value}");
        foreach (var item in items) Trace($"{method}|{item}");

    }

    public static void Trace<T>(string method, T value, params object[] items)
    {
        // Serializes the value and the items to JSON, then hands them to the string overload, so
        // an object {A=1} under "Load" is logged as Load|{"A":1}.
        Trace(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Trace(method, JsonConvert.SerializeObject(item));
    }
    #endregion

    #region override Debug
    /// <summary>
    /// Detailed notifications for development
    /// </summary>
    public static void Debug<T>(T value)
    {
        // Same flow as Trace, but at Debug level with a dark blue foreground.
        Console.ForegroundColor = ConsoleColor.DarkBlue;
        try
        {
            if (value.IsPrimitive()) Default.Debug(value);
            else Default.Debug(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }

    public static void Debug<T>(bool condition, T value)
    {
        if (condition) Debug(value);
    }

    public static void Debug<T>(T value, params object[] items)
    {
        Debug(value);
        foreach (var item in items) Debug(item);
    }

    public static void Debug(string method, string value, params string[] items)
    {
        Debug($"{method}|{value}");
        foreach (var item in items) Debug($"{method}|{item}");

    }

    public static void Debug<T>(string method, T value, params object[] items)
    {
        Debug(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Debug(method, JsonConvert.SerializeObject(item));
    }

    #endregion

    #region override Info
    /// <summary>
    /// General information for features
    /// </summary>
    public static void Info<T>(T value)
    {
        // Same flow at Info level, with a dark green foreground.
        Console.ForegroundColor = ConsoleColor.DarkGreen;
        try
        {
            if (value.IsPrimitive()) Default.Info(value);
            else Default.Info(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }

    public static void Info<T>(bool condition, T value)
    {
        if (condition) Info(value);
    }

    public static void Info<T>(T value, params object[] items)
    {
        Info(value);
        foreach (var item in items) Info(item);
    }

    public static void Info(string method, string value, params string[] items)
    {
        Info($"{method}|{value}");
        foreach (var item in items) Info($"{method}|{item}");

    }

    public static void Info<T>(string method, T value, params object[] items)
    {
        Info(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Info(method, JsonConvert.SerializeObject(item));
    }
    #endregion

    #region override Warn
    /// <summary>
    /// Failure to predict available alarms
    /// </summary>
    public static void Warn<T>(T value)
    {
        // Same flow at Warn level, with a dark yellow foreground.
        Console.ForegroundColor = ConsoleColor.DarkYellow;
        try
        {
            if (value.IsPrimitive()) Default.Warn(value);
            else Default.Warn(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }
    public static void Warn<T>(bool condition, T value)
    {
        if (condition) Warn(value);
    }

    public static void Warn<T>(T value, params object[] items)
    {
        Warn(value);
        foreach (var item in items) Warn(item);
    }

    public static void Warn(string method, string value, params string[] items)
    {
        Warn($"{method}|{value}");
        foreach (var item in items) Warn($"{method}|{item}");

    }

    public static void Warn<T>(string method, T value, params object[] items)
    {
        Warn(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Warn(method, JsonConvert.SerializeObject(item));
    }

    #endregion

    #region override Error
    /// <summary>
    /// Failure impacting a specific request or workflow
    /// </summary>
    public static void Error<T>(T value)
    {
        // Same flow at Error level, with a dark red foreground.
        Console.ForegroundColor = ConsoleColor.DarkRed;
        try
        {
            if (value.IsPrimitive()) Default.Error(value);
            else Default.Error(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }

    public static void Error<T>(bool condition, T value)
    {
        if (condition) Error(value);
    }

    public static void Error<T>(T value, params object[] items)
    {
        Error(value);
        foreach (var item in items) Error(item);
    }

    public static void Error(string method, string value, params string[] items)
    {
        Error($"{method}|{value}");
        foreach (var item in items) Error($"{method}|{item}");

    }

    public static void Error<T>(string method, T value, params object[] items)
    {
        Error(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Error(method, JsonConvert.SerializeObject(item));
    }

    #endregion

    #region override Fatal
    /// <summary>
    /// Failures requiring immediate attention
    /// </summary>
    public static void Fatal<T>(T value)
    {
        // Fatal changes the background colour rather than the foreground; ResetColor in the
        // finally block restores both.
        Console.BackgroundColor = ConsoleColor.DarkRed;
        try
        {
            if (value.IsPrimitive()) Default.Fatal(value);
            else Default.Fatal(JsonConvert.SerializeObject(value));
        }
        finally
        {
            Console.ResetColor();
        }
    }

    public static void Fatal<T>(bool condition, T value)
    {
        if (condition) Fatal(value);
    }

    public static void Fatal<T>(T value, params object[] items)
    {
        Fatal(value);
        foreach (var item in items) Fatal(item);
    }

    public static void Fatal(string method, string value, params string[] items)
    {
        Fatal($"{method}|{value}");
        foreach (var item in items) Fatal($"{method}|{item}");

    }

    /// <summary>
    /// Like the other levels, every item is serialized separately and logged as its own Fatal entry
    /// under the same method prefix.
    /// </summary>
    public static void Fatal<T>(string method, T value, params object[] items)
    {
        Fatal(method, JsonConvert.SerializeObject(value));
        foreach (var item in items) Fatal(method, JsonConvert.SerializeObject(item));
    }
    #endregion
}
