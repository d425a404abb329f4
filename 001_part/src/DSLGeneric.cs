/*
 * Wraps a value of any type for scripts. It supports only equality comparison, copying, text
 * conversion and a presence test; arithmetic throws NotImplementedException.
 */
using System;
using UnityEngine;

public class DSLGeneric<T> : DSLValue<T>, IDSLValue<T>
{
    public override Relop Compare(DSLValue _other)
    {
        // The other operand must be a DSLGeneric of the same T. Only Equal or NotEqual is
        // returned, decided by the type's default equality comparer.
        if (defaultComparer.Equals(((DSLGeneric<T>)_other).value, value))
            return Relop.Equal;

        return Relop.NotEqual;
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLGeneric<T>();

        DSLGeneric<T> resultVal = (DSLGeneric<T>)result;
        resultVal.value = value;
        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        throw new NotImplementedException("arithmetic is not supported");
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        throw new NotImplementedException("arithmetic is not supported");
    }

    public override DSLValue Func(DSLValue result, string func, DSLValue[] arguments, int argumentCount)
    {
        switch (func)
        {
            // A null value converts to an empty string instead of throwing.
            case "string":
                {
                    if (result == null)
                        result = new DSLString();

                    ((DSLString)result).value = value != null ? value.ToString() : "";
                    break;
                }

            // exists is true whenever value is not null, so for a non-nullable value type T it is
            // always true.
            case "exists":
                {
                    if (result == null)
                        result = new DSLBool();
                    ((DSLBool)result).value = value != null;
                    break;
                }

            default:
                throw new NotImplementedException("func " + func + " not implemented");
        }

        return result;
    }
}
