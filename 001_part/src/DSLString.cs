/*
 * Holds text for scripts. Only equality comparison and concatenation with + are supported, and
 * Func provides lowercase conversion, left padding and a non-blank test. Results go into the
 * passed object, or into a new one when it is null.
 */
using System;
using UnityEngine;

public class DSLString : DSLValue<string>, IDSLValue<string>
{
    public static readonly DSLString Empty = new()
    {
        value = ""
    };

    public override Relop Compare(DSLValue _other)
    {
        // Strings yield only Equal or NotEqual, using ordinal text equality; a non-string partner
        // throws NotImplementedException.
        if (_other is DSLString other)
        {
            if (value == other.value)
                return Relop.Equal;

            return Relop.NotEqual;
        }

        throw new NotImplementedException("string comparison is not supported");
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLString();

        DSLString val = (DSLString)result;
        val.value = value;
        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        if (result == null)
            result = new DSLString();

        // Appends this text to the result, which serves as the left operand: result "ab" with this
        // "cd" becomes "abcd". A newly created result starts as null, and null plus "cd" gives
        // "cd".
        if (op == "+")
            ((DSLString)result).value += value;
        else
            throw new NotImplementedException("operator '" + op + "' can't be applied to strings");

        return result;
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        throw new NotImplementedException("operator '-' can't be applied to strings");
    }

    public override DSLValue Func(DSLValue result, string func, DSLValue[] arguments, int argumentCount)
    {
        switch (func)
        {
            case "string":
                {
                    if (result == null)
                        result = new DSLString();

                    // With a first argument of 1 the text is lowercased; without one, or with any
                    // other argument, it is copied as is.
                    if (arguments != null && ((DSLInt)arguments[0]).value == 1)
                    {
                        ((DSLString)result).value = value?.ToLowerInvariant();
                    }
                    else
                    {
                        ((DSLString)result).value = value;
                    }
                    break;
                }

            case "leftpad":
                {
                    if (result == null)
                        result = new DSLString();

                    DSLString text = (DSLString)result;
                    text.value = LeftPad(value, arguments, argumentCount);
                    break;
                }

            case "exists":
                {
                    if (result == null)
                        result = new DSLBool();

                    DSLBool boolResult = (DSLBool)result;
                    // Returns false for null, empty or whitespace-only text; for example, "  "
                    // gives false.
                    boolResult.value = !string.IsNullOrWhiteSpace(value);
                    break;
                }

            default:
                throw new NotImplementedException("func " + func + " not implemented");
        }

        return result;
    }

    public override string ToString()
    {
        // A null value prints as an empty string instead of throwing.
        return value ?? string.Empty;
    }
}
