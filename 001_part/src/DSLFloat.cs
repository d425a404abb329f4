/*
 * Represents a float script value. Compare accepts a DSLFloat or a DSLInt and returns every
 * relation that holds as flags. Arithmetic and FlipSign write into the result object, which serves
 * as the left operand. Func dispatches named conversions and rounding, reusing the result object
 * when one is given and creating one when it is null.
 */
using System;
using UnityEngine;

public class DSLFloat : DSLValue<float>, IDSLValue<float>
{
    public override Relop Compare(DSLValue _other)
    {
        // Both branches return every relation that holds; for example, 2.5 against the int 3
        // yields NotEqual, Less and LessOrEqual.
        if (_other is DSLFloat otherfloat)
        {
            if (value == otherfloat.value)
                return Relop.Equal | Relop.LessOrEqual | Relop.GreaterOrEqual;

            if (value > otherfloat.value)
                return Relop.NotEqual | Relop.Greater | Relop.GreaterOrEqual;

            return Relop.NotEqual | Relop.Less | Relop.LessOrEqual;
        }
        else
        {
            // An operand that is neither a DSLFloat nor a DSLInt throws InvalidCastException here.
            DSLInt otherint = (DSLInt)_other;

            if (value == otherint.value)
                return Relop.Equal | Relop.LessOrEqual | Relop.GreaterOrEqual;

            if (value > otherint.value)
                return Relop.NotEqual | Relop.Greater | Relop.GreaterOrEqual;

            return Relop.NotEqual | Relop.Less | Relop.LessOrEqual;
        }
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLFloat();

        if (result is DSLFloat resultFloat)
            resultFloat.value = value;
        else result = new DSLFloat();

        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        // result is the left operand and this value is the right, so with result 7 and this 2, the
        // op "-" leaves 5 in result. An unknown op leaves result unchanged, and result must
        // already be a DSLFloat.
        DSLFloat value = (DSLFloat)result;

        switch (op)
        {
            case "+":
                value.value += base.value;
                break;
            case "-":
                value.value -= base.value;
                break;
            case "*":
                value.value *= base.value;
                break;
            case "/":
                value.value /= base.value;
                break;
            case "^":
                // Raises the left operand to the power of this value; for example, 2 ^ 3 gives 8.
                value.value = Mathf.Pow(value.value, base.value);
                break;
        }

        return result;
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        DSLFloat value = (DSLFloat)result;
        // Only this value is read, and the result's previous content is overwritten with its
        // negation.
        value.value = -base.value;
        return result;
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
                text.value = value.ToString();
                break;
            }

            case "leftpad":
            {
                if (result == null)
                    result = new DSLString();

                DSLString text = (DSLString)result;
                // The float is rounded to the nearest int before padding, so 3.6 is padded as "4".
                text.value = LeftPad(Mathf.RoundToInt(value).ToString(), arguments, argumentCount);
                break;
            }

            case "abs":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                result_.value = Mathf.Abs(value);
                break;
            }

            case "round":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                // The optional first argument, which must be a DSLInt, sets the number of decimal
                // digits.
                int digits = arguments != null ? ((DSLInt)arguments[0]).value : 0;
                if (digits > 0)
                {
                    // Scales, rounds and scales back: with digits 2, 3.14159 becomes 314.159,
                    // rounds to 314 and divides back to 3.14. Zero or negative digits round to a
                    // whole number.
                    float power = Mathf.Pow(10, digits);
                    result_.value = Mathf.Round(value * power) / power;
                }
                else
                {
                    result_.value = Mathf.Round(value);
                }
                break;
            }

            case "floor":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                result_.value = Mathf.Floor(value);
                break;
            }

            case "ceil":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                result_.value = Mathf.Ceil(value);
                break;
            }

            case "sfloor":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                result_.value = MathUtils.SFloor(value);
                break;
            }

            case "sceil":
            {
                if (result == null)
                    result = new DSLFloat();

                DSLFloat result_ = (DSLFloat)result;
                result_.value = MathUtils.SCeil(value);
                break;
            }

            default:
                // Unknown func names throw, and result is left untouched.
                throw new NotImplementedException("func " + func + " not implemented");
        }

        return result;
    }
}
