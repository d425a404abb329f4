/*
 * Holds an enum value for scripts; it can be tested for equality against another DSLEnum of the
 * same type or against a DSLString holding its name, and it can be turned into text. Results go
 * into the passed result object, or into a new one when it is null. Arithmetic and FlipSign throw
 * NotImplementedException.
 */
using System;
using UnityEngine;

public class DSLEnum<T> : DSLValue<T>, IDSLValue<T> where T : struct, Enum
{
    public override Relop Compare(DSLValue _other)
    {
        // Enum comparison returns only Equal or NotEqual and carries no ordering flags.
        if (_other is DSLString)
        {
            // A string operand is matched against the enum's name text as EnumUtils.ToString
            // produces it.
            if (EnumUtils.ToString(value) == ((DSLString)_other).value)
                return Relop.Equal;
            return Relop.NotEqual;
        }
        else
        {
            if (defaultComparer.Equals(((DSLEnum<T>)_other).value, value))
                return Relop.Equal;

            return Relop.NotEqual;
        }
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLEnum<T>();

        DSLEnum<T> resultEnum = (DSLEnum<T>)result;
        resultEnum.value = value;
        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        throw new NotImplementedException("enum arithmetic is not supported");
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        throw new NotImplementedException("enum arithmetic is not supported");
    }

    public override DSLValue Func(DSLValue result, string func, DSLValue[] arguments, int argumentCount)
    {
        switch (func)
        {
            // Argument 1 gives lowercase text; no argument, or another one, gives the name as is.
            case "string":
                {
                    string res;

                    // When arguments is non-null, its first entry must be a DSLInt, otherwise the
                    // cast throws.
                    if (arguments != null && ((DSLInt)arguments[0]).value == 1)
                    {
                        res = EnumUtils.ToLowerCaseString(value);
                    }
                    else
                    {
                        res = EnumUtils.ToString(value);
                    }

                    if (result == null)
                        result = new DSLString();
                    ((DSLString)result).value = res;

                    return result;
                }
        }

        // Any func name other than string reaches this throw.
        throw new NotImplementedException("func " + func + " not implemented");
    }
}
