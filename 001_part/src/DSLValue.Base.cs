using System;

/// <summary>
/// A DSL value of any type, as the visitor handles it. Results are written into a given result
/// object when one is passed (so evaluations can reuse it), or into a new one.
/// </summary>
public abstract class DSLValue
{
    public abstract Relop Compare(DSLValue other);
    public abstract DSLValue Copy(DSLValue result);
    /// <summary>Applies "result op this" and returns the result.</summary>
    public abstract DSLValue Arithmetic(DSLValue result, string op);
    public abstract DSLValue FlipSign(DSLValue result);
    public abstract DSLValue Func(DSLValue result, string func, DSLValue[] arguments, int argumentCount);
    public abstract void SubscribeToVariable(Variable variable);
    public abstract void Subscribe(Action action);

    /// <summary>
    /// leftpad(value, width[, 'padding']): pads on the left to width with the padding's first
    /// character, a space by default.
    /// </summary>
    protected static string LeftPad(string value, DSLValue[] arguments, int argumentCount)
    {
        if (argumentCount < 1)
            return value;
        char padding = argumentCount > 1 && arguments[1] is DSLString pad && !string.IsNullOrEmpty(pad.value) ? pad.value[0] : ' ';
        return (value ?? "").PadLeft(((DSLInt)arguments[0]).value, padding);
    }
}
