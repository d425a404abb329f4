/*
 * Wraps a bool as a script value: Compare returns every relation that holds as flags, and Copy and
 * the string conversion write into the given result object or a new one. Arithmetic and FlipSign
 * throw NotImplementedException.
 */
using System;
using UnityEngine;

public class DSLBool : DSLValue<bool>
{
    public override Relop Compare(DSLValue _other)
    {
        // The other operand must be a DSLBool; any other type throws InvalidCastException.
        DSLBool other = (DSLBool)_other;

        if (value == other.value)
            return Relop.Equal | Relop.LessOrEqual | Relop.GreaterOrEqual;

        // The values differ at this point, so true ranks above false: true compared with false
        // yields NotEqual, Greater and GreaterOrEqual.
        if (value == true)
            return Relop.NotEqual | Relop.Greater | Relop.GreaterOrEqual;

        return Relop.NotEqual | Relop.Less | Relop.LessOrEqual;
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLBool();

        DSLBool other = (DSLBool)result;
        other.value = value;
        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        throw new NotImplementedException("bool arithmetic is not supported");
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        throw new NotImplementedException("bool arithmetic is not supported");
    }

    public override DSLValue Func(DSLValue result, string func, DSLValue[] arguments, int argumentCount)
    {
        switch (func)
        {
            case "string":
            {
                if (result == null)
                    result = new DSLString();

                DSLString text = (DSLString)result;
                text.value = value ? "True" : "False";

                break;
            }

            default:
                throw new NotImplementedException("func " + func + " not implemented");
        }

        return result;
    }
}
