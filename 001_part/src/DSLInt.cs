/*
 * Represents an int script value that mixes with DSLFloat: Compare and Arithmetic accept an int or
 * a float partner, and Copy can widen into a DSLFloat target. Each Func case writes its result and
 * then jumps to the shared round case, which returns it. The rounding names do no work on an int.
 */
using System;
using UnityEngine;

public class DSLInt : DSLValue<int>, IDSLValue<int>
{
    public override Relop Compare(DSLValue _other)
    {
        // Every relation that holds comes back as flags; for example, 5 against 3 yields NotEqual,
        // Greater and GreaterOrEqual.
        if (_other is DSLInt otherInt)
        {
            if (value == otherInt.value)
                return Relop.Equal | Relop.LessOrEqual | Relop.GreaterOrEqual;

            if (value > otherInt.value)
                return Relop.NotEqual | Relop.Greater | Relop.GreaterOrEqual;

            return Relop.NotEqual | Relop.Less | Relop.LessOrEqual;
        }
        else
        {
            // A mixed comparison converts this int to float, and a partner of any other type
            // throws InvalidCastException.
            DSLFloat otherFloat = (DSLFloat)_other;

            if (value == otherFloat.value)
                return Relop.Equal | Relop.LessOrEqual | Relop.GreaterOrEqual;

            if (value > otherFloat.value)
                return Relop.NotEqual | Relop.Greater | Relop.GreaterOrEqual;

            return Relop.NotEqual | Relop.Less | Relop.LessOrEqual;
        }
    }

    public override DSLValue Copy(DSLValue result)
    {
        if (result == null) result = new DSLInt();

        // A DSLFloat target receives the int widened to float, so 4 becomes 4.0; any other target
        // type throws InvalidCastException.
        if (result is DSLInt resultInt)
            resultInt.value = value;
        else
        {
            DSLFloat resultFloat = (DSLFloat)result;
            resultFloat.value = value;
        }

        return result;
    }

    public override DSLValue Arithmetic(DSLValue result, string op)
    {
        // result is the left operand and this int is the right. An int result keeps integer
        // arithmetic, while a float result receives this value converted to float.
        if (result is DSLInt resultInt)
        {
            switch (op)
            {
                case "+":
                    resultInt.value += value;
                    break;
                case "-":
                    resultInt.value -= value;
                    break;
                case "*":
                    resultInt.value *= value;
                    break;
                case "/":
                    // Integer division truncates toward zero, so 7 / 2 leaves 3, and a zero
                    // divisor throws DivideByZeroException.
                    resultInt.value /= value;
                    break;
                case "^":
                    // The float power is truncated back to int; for example, 2 ^ -1 gives 0.5 and
                    // stores 0.
                    resultInt.value = (int)Mathf.Pow(resultInt.value, value);
                    break;
            }
        }
        else
        {
            DSLFloat resultFloat = (DSLFloat)result;

            switch (op)
            {
                case "+":
                    resultFloat.value += value;
                    break;
                case "-":
                    resultFloat.value -= value;
                    break;
                case "*":
                    resultFloat.value *= value;
                    break;
                case "/":
                    resultFloat.value /= value;
                    break;
                case "^":
                    resultFloat.value = Mathf.Pow(resultFloat.value, value);
                    break;
            }
        }

        return result;
    }

    public override DSLValue FlipSign(DSLValue result)
    {
        // result must be a DSLInt, and its old content is replaced by the negated value of this
        // int.
        DSLInt value = (DSLInt)result;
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
                // The goto only reaches the shared return below, and no rounding is applied.
                goto case "round";
            }

            case "abs":
            {
                if (result == null)
                    result = new DSLInt();

                DSLInt result_ = (DSLInt)result;
                result_.value = Mathf.Abs(value);
                goto case "round";
            }

            case "leftpad":
            {
                if (result == null)
                    result = new DSLString();

                DSLString text = (DSLString)result;
                text.value = LeftPad(value.ToString(), arguments, argumentCount);
                goto case "round";
            }

            case "float":
                {
                    if (result == null)
                        result = new DSLFloat();

                    DSLFloat result_ = (DSLFloat)result;
                    // Widens to float so that later operations use float arithmetic; for example,
                    // 3 becomes 3.0.
                    result_.value = value;
                    goto case "round";
                }

            // These names return the given result object as it is, without writing to it, so a
            // null result comes back as null.
            case "round":
            case "floor":
            case "ceil":
            case "sfloor":
            case "sceil":
                {
                    return result;
                }
        }

        throw new NotImplementedException("func " + func + " not implemented");
    }
}
