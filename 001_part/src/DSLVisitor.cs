/*
 * Evaluates a parsed DSL template by walking its ANTLR parse tree and producing DSLValue results.
 * Text segments and embedded programs are joined into one string, while a template holding a
 * single program returns that program's value directly. A program runs its assignment and
 * base-name statements in order, then evaluates one final expression down the precedence chain
 * from ternary to atoms. Result objects are kept per parse-tree node in a static cache shared by
 * every instance, so repeated evaluations overwrite the same objects instead of allocating new
 * ones. Each variable is resolved by name, wrapped once in a typed DSLValue and subscribed so that
 * its changes call the evaluator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Antlr4.Runtime;
using static DSLParser;

public class DSLVisitor : DSLParserBaseVisitor<DSLValue>
{
    /// <summary>
    /// Shared buffer for a function's extra arguments, reused on every call. It has room for five,
    /// so a call with more than five arguments makes Array.Copy throw.
    /// </summary>
    DSLValue[] funcArguments = new DSLValue[5];

    /// <summary>
    /// Maps the DSL's simple types to CLR types for the checks in VisitVariable. The _enum entry is
    /// System.Enum, which is used as a base class to test against rather than matched exactly.
    /// </summary>
    static readonly Dictionary<SimpleType, Type> types = new Dictionary<SimpleType, Type>()
    {
        {SimpleType._bool, typeof(bool)},
        {SimpleType._int, typeof(int)},
        {SimpleType._float, typeof(float)},
        {SimpleType._string, typeof(string)},
        {SimpleType._enum, typeof(Enum)},
    };

    /// <summary>
    /// Turns RELOP token text into Relop values, which VisitEquation combines with Compare results
    /// as bit flags.
    /// </summary>
    static readonly Dictionary<string, Relop> strToRelop = new Dictionary<string, Relop>
    {
        {"==", Relop.Equal},
        {"!=", Relop.NotEqual},
        {"<", Relop.Less},
        {"<=", Relop.LessOrEqual},
        {">", Relop.Greater},
        {">=", Relop.GreaterOrEqual},
    };

    /// <summary>
    /// Holds one result object per parse-tree node, shared by all visitor instances. A value
    /// returned from a cached node is the same object that the next visit of that node overwrites,
    /// so a caller that keeps it sees it change.
    /// </summary>
    static Dictionary<ParserRuleContext, DSLValue> cache = new Dictionary<ParserRuleContext, DSLValue>();
    /// <summary>
    /// Holds one wrapper per fully qualified variable name, shared by all instances, so every node
    /// that uses a name reads the same object.
    /// </summary>
    static Dictionary<string, DSLValue> variables = new Dictionary<string, DSLValue>();
    /// <summary>
    /// Stores the qualified name resolved for each variable node the first time it is visited.
    /// Later changes to baseName therefore do not rename that node.
    /// </summary>
    static Dictionary<VariableContext, string> varNameCache = new Dictionary<VariableContext, string>();
    /// <summary>
    /// Created on the first assignment. This class never clears it, so entries last for the
    /// visitor's lifetime.
    /// </summary>
    Dictionary<string, DSLValue> localVariables;
    DSLEvaluator evaluator;
    Variables varController;
    /// <summary>
    /// Prefix set by base-setter statements and applied to variable names resolved after it. Each
    /// template visit clears it at the end so it does not carry into the next template.
    /// </summary>
    string baseName;

    public DSLVisitor(DSLEvaluator _evaluator, Variables _variables)
    {
        evaluator = _evaluator;
        varController = _variables;
    }

    public override DSLValue VisitTemplate(TemplateContext context)
    {
        // A template that is exactly one program returns that program's own value, not a string,
        // so a non-string result keeps its type.
        if (context.children.Count == 1 && context.program(0) != null)
        {
            DSLValue single = Visit(context.program(0));
            baseName = null;
            return single;
        }

        // The cached DSLString is reused and reset to "" below, so a string returned by an earlier
        // call is overwritten.
        cache.TryGetValue(context, out DSLValue outValue);
        if (outValue == null)
        {
            outValue = new DSLString();
            cache.Add(context, outValue);
        }
        DSLString retVal = (DSLString)outValue;

        retVal.value = "";
        int txtCount = 0, progCount = 0;
        // Walks the children in source order and keeps separate indexes for programs and TEXT
        // tokens, so the output keeps their interleaving. Each program's result is appended
        // through string concatenation, which uses its string form.
        for (int i = 0; i < context.children.Count; i++)
        {
            if (context.children[i] is ProgramContext)
            {
                retVal.value += Visit(context.program(progCount++));
            }
            else
            {
                retVal.value += context.TEXT(txtCount++).GetText();
            }
        }
        baseName = null;
        return retVal;
    }

    public override DSLValue VisitProgram(ProgramContext context)
    {
        int i = 0;
        // statement(i) returns null once i passes the last statement, which ends the loop.
        // Statements run before the final expression so that their assignments and base name apply
        // to it.
        while (context.statement(i++) is StatementContext statement)
            Visit(statement);
        return Visit(context.expression());
    }

    public override DSLValue VisitStatement(StatementContext context)
    {
        if (context.assignment() != null)
        {
            return Visit(context.assignment());
        }
        else
        {
            return Visit(context.baseSetter());
        }
    }

    public override DSLValue VisitBaseSetter(BaseSetterContext context)
    {
        if (context.NULL() != null)
        {
            baseName = null;
        }
        else
        {
            // Stores the constant's whole matched text as the prefix.
            baseName = context.stringConstant().GetText();
        }
        return null;
    }

    public override DSLValue VisitAssignment(AssignmentContext context)
    {
        localVariables ??= new Dictionary<string, DSLValue>();

        string varName = context.LOCALVARIABLE().GetText();
        // Stores the object the expression returned. If that object comes from the node cache, it
        // may later be overwritten.
        localVariables[varName] = Visit(context.expression());
        return null;
    }

    public override DSLValue VisitExpression(ExpressionContext context)
    {
        return Visit(context.ternaryExpression());
    }

    public override DSLValue VisitTernaryExpression(TernaryExpressionContext context)
    {
        DSLValue condition = Visit(context.orExpression(0));
        if (context.QUESTION() != null)
        {
            // The condition must be a DSLBool. Only the chosen branch is evaluated.
            return ((DSLBool)condition).value ? Visit(context.orExpression(1)) : Visit(context.orExpression(2));
        }
        return condition;
    }

    public override DSLValue VisitOrExpression(OrExpressionContext context)
    {
        DSLValue left = Visit(context.andExpression(0));
        // With no OR the left value passes through unchanged, and no cache entry is made.
        if (context.OR(0) == null)
            return left;

        DSLValue outValue;
        bool ok = cache.TryGetValue(context, out outValue);
        // Copy receives the cached object, which is null on the first visit, and its result
        // becomes the node's stored value.
        outValue = left.Copy(outValue);
        if (!ok)
            cache.Add(context, outValue);
        if (context.OR(0) != null)
        {
            DSLBool ret = (DSLBool)outValue;
            if (ret.value)
                return outValue;
            int i = 0;
            // i is incremented after the check, so andExpression(i) is the operand right of the
            // current OR. For "a || b || c", b is visited at i=1 and c at i=2. The loop stops at
            // the first true operand, so later operands are not evaluated.
            while (context.OR(i++) != null)
            {
                ret.value = (ret.value || ((DSLBool)Visit(context.andExpression(i))).value);
                if (ret.value)
                {
                    return outValue;
                }
            }
        }
        return outValue;
    }

    public override DSLValue VisitAndExpression(AndExpressionContext context)
    {
        DSLValue left = Visit(context.equation(0));
        if (context.AND(0) == null)
            return left;

        DSLValue outValue;
        bool ok = cache.TryGetValue(context, out outValue);
        outValue = left.Copy(outValue);
        if (!ok)
            cache.Add(context, outValue);
        if (context.AND(0) != null)
        {
            DSLBool ret = (DSLBool)outValue;
            if (!ret.value)
                return outValue;
            // Mirrors the OR loop but stops at the first false operand, so "a && b && c" with b
            // false never visits c.
            int i = 0;
            while (context.AND(i++) != null)
            {
                ret.value = (ret.value && ((DSLBool)Visit(context.equation(i))).value);
                if (!ret.value)
                {
                    return outValue;
                }
            }
        }
        return outValue;
    }


    public override DSLValue VisitEquation(EquationContext context)
    {
        DSLValue left = Visit(context.additiveExpression(0));
        if (context.RELOP() == null)
            return left;

        // Only a comparison gets a cached DSLBool. A bare additive expression is returned as is.
        cache.TryGetValue(context, out DSLValue outValue);
        if (outValue == null)
        {
            outValue = new DSLBool();
            cache.Add(context, outValue);
        }
        if (context.RELOP() != null)
        {
            // The comparison holds when the operator's Relop value and the Compare result share
            // any set bit. An operator text missing from strToRelop throws.
            DSLValue right = Visit(context.additiveExpression(1));
            ((DSLBool)outValue).value = ((int)strToRelop[context.RELOP().GetText()] & (int)left.Compare(right)) > 0;
        }
        return outValue;
    }

    public override DSLValue VisitAdditiveExpression(AdditiveExpressionContext context)
    {
        DSLValue left = Visit(context.multiplyingExpression(0));
        if (context.PLUSORMINUS(0) == null)
            return left;

        DSLValue outValue;
        bool ok = cache.TryGetValue(context, out outValue);
        outValue = left.Copy(outValue);
        if (!ok)
            cache.Add(context, outValue);
        int i = 0;
        // Folds the operands left to right. Because i has already been incremented, the operator
        // is PLUSORMINUS(i-1). For "a - b + c", b is combined with "-" and then c with "+". The
        // right operand's Arithmetic receives the running total.
        while (context.PLUSORMINUS(i++) != null)
            outValue = Visit(context.multiplyingExpression(i)).Arithmetic(outValue, context.PLUSORMINUS(i-1).GetText());

        return outValue;
    }

    public override DSLValue VisitMultiplyingExpression(MultiplyingExpressionContext context)
    {
        DSLValue left = Visit(context.powExpression(0));
        if (context.MULTORDIV(0) == null)
            return left;

        DSLValue outValue;
        bool ok = cache.TryGetValue(context, out outValue);
        outValue = left.Copy(outValue);
        if (!ok)
            cache.Add(context, outValue);

        int i = 0;
        // Uses the same left-to-right fold as the additive loop, with MULTORDIV(i-1) as the
        // operator between the running total and operand i.
        while (context.MULTORDIV(i++) != null)
            outValue = Visit(context.powExpression(i)).Arithmetic(outValue, context.MULTORDIV(i-1).GetText());

        return outValue;
    }

    public override DSLValue VisitPowExpression(PowExpressionContext context)
    {
        DSLValue left = Visit(context.negatedExpression(0));
        if (context.POW(0) == null)
            return left;

        DSLValue outValue;
        bool ok = cache.TryGetValue(context, out outValue);
        outValue = left.Copy(outValue);
        if (!ok)
            cache.Add(context, outValue);
        int i = 0;
        // Every operator here is "^", so the operands are folded strictly in source order rather
        // than grouped from the right.
        while (context.POW(i++) != null)
            outValue = Visit(context.negatedExpression(i)).Arithmetic(outValue, "^");

        return outValue;
    }

    public override DSLValue VisitNegatedExpression(NegatedExpressionContext context)
    {
        if(context.NEG() != null)
        {
            cache.TryGetValue(context, out DSLValue outValue);
            // The operand must be a DSLBool. Nesting, as in "!!x", recurses through this method,
            // and each level has its own cached object.
            DSLBool val = (DSLBool)Visit(context.negatedExpression());
            if (outValue == null)
            {
                outValue = val.Copy(outValue);
                cache.Add(context, outValue);
            }
            ((DSLBool)outValue).value = !val.value;
            return outValue;
        }
        return Visit(context.signedAtom());
    }

    public override DSLValue VisitSignedAtom(SignedAtomContext context)
    {
        if (context.MINUS() != null)
        {
            cache.TryGetValue(context, out DSLValue outValue);
            // Nested minus signs recurse. FlipSign receives the cached object, and its result is
            // returned without updating the cache.
            DSLValue val = Visit(context.signedAtom());
            if (outValue == null)
            {
                outValue = val.Copy(outValue);
                cache.Add(context, outValue);
            }
            outValue = val.FlipSign(outValue);
            return outValue;
        }
        return Visit(context.atom());
    }

    public override DSLValue VisitAtom(AtomContext context)
    {
        if (context.number() != null)
        {
            return Visit(context.number());
        }
        else if (context.boolConstant() != null)
        {
            return Visit(context.boolConstant());
        }
        else if (context.stringConstant() != null)
        {
            return Visit(context.stringConstant());
        }
        else if (context.variable() != null)
        {
            return Visit(context.variable());
        }
        else if (context.localVariable() != null)
        {
            return Visit(context.localVariable());
        }
        else if (context.func() != null)
        {
            return Visit(context.func());
        }
        else if (context.expression() != null)
        {
            return Visit(context.expression());
        }
        // Returns null when no alternative matched.
        return null;
    }

    public override DSLValue VisitNumber(NumberContext context)
    {
        // Literals are parsed once per node, and later visits return the same object.
        if (cache.TryGetValue(context, out DSLValue outValue))
            return outValue;

        if (context.FLOAT_NUMBER() != null)
        {
            // The invariant culture makes "1.5" parse the same whatever the current culture's
            // decimal separator is.
            outValue = new DSLFloat() { value = float.Parse(context.FLOAT_NUMBER().GetText(), NumberFormatInfo.InvariantInfo) };
        }
        else
        {
            outValue = new DSLInt() { value = int.Parse(context.INT_NUMBER().GetText(), NumberFormatInfo.InvariantInfo) };
        }
        cache.Add(context, outValue);
        return outValue;
    }

    public override DSLValue VisitBoolConstant(BoolConstantContext context)
    {
        if (cache.TryGetValue(context, out DSLValue outValue))
            return outValue;

        if (context.TRUE() != null)
        {
            outValue = new DSLBool { value = true };
        }
        else
        {
            outValue = new DSLBool { value = false };
        }
        cache.Add(context, outValue);
        return outValue;
    }

    public override DSLValue VisitStringConstant(StringConstantContext context)
    {
        if (cache.TryGetValue(context, out DSLValue outValue))
            return outValue;

        // The value is the node's whole matched text.
        outValue = new DSLString { value = context.GetText() };
        cache.Add(context, outValue);
        return outValue;
    }

    public override DSLValue VisitFunc(FuncContext context)
    {
        string funcname = context.FUNCNAME().GetText();

        // "empty" evaluates none of its arguments and always returns the cached DSLString.Empty.
        if (funcname == "empty")
        {
            if (cache.TryGetValue(context, out DSLValue emptyValue))
            {
                return emptyValue;
            }
            emptyValue = DSLString.Empty;
            cache.Add(context, emptyValue);
            return emptyValue;
        }

        // The first expression is the value that the function is called on. The remaining
        // expressions become its arguments.
        DSLValue left = Visit(context.expression(0));
        int count = context.expression().Length;
        if (count > 1)
        {

            DSLValue[] args = new DSLValue[count - 1];
            for (int i = 1; i < count; i++)
            {
                args[i-1] = Visit(context.expression(i));
            }
            // funcArguments may still hold entries from an earlier call beyond count - 1, so the
            // count passed to Func marks how many are current.
            Array.Copy(args, funcArguments, count - 1);
        }

        bool ok = cache.TryGetValue(context, out DSLValue outValue);
        // A call with no extra arguments passes null and a count of 0.
        outValue = left.Func(outValue, funcname, count > 1 ? funcArguments : null, count - 1);
        if (!ok)
            cache.Add(context, outValue);

        return outValue;
    }

    public override DSLValue VisitLocalVariable(LocalVariableContext context)
    {
        // Throws if no earlier assignment stored this name.
        return localVariables[context.GetText()];

    }

    public override DSLValue VisitVariable(VariableContext context)
    {
        varNameCache.TryGetValue(context, out var name);
        bool firstTime = false;
        if (name == null)
        {
            name = context.GetText();
            // With baseName "player" and text "hp", the stored name is "player.hp".
            if (baseName != null)
                name = $"{baseName}.{name}";
            varNameCache.Add(context, name);
            firstTime = true;
        }

        variables.TryGetValue(name, out DSLValue value);
        // The first reference to a name anywhere creates its wrapper from the controller's
        // variable type.
        if(value == null)
        {
            Variable stateVar = varController.GetVariable(name);

            if (stateVar.type == types[SimpleType._bool])
                value = new DSLBool();
            else if (stateVar.type == types[SimpleType._int])
                value = new DSLInt();
            else if (stateVar.type == types[SimpleType._float])
                value = new DSLFloat();
            else if (stateVar.type == types[SimpleType._string])
                value = new DSLString();
            else if (stateVar.type.IsSubclassOf(types[SimpleType._enum]))
                value = typeof(DSLEnum<>).MakeGenericType(stateVar.type).GetConstructor(Type.EmptyTypes).Invoke(new object[] { }) as DSLValue;
            else
                value = typeof(DSLGeneric<>).MakeGenericType(stateVar.type).GetConstructor(Type.EmptyTypes).Invoke(new object[] { }) as DSLValue;

            // Links the wrapper to the underlying variable before it is shared through the
            // variables map.
            value.SubscribeToVariable(stateVar);
            variables.Add(name, value);
        }

        // Subscription happens once per parse-tree node, not once per name, so a name used at two
        // places registers evaluator.Evaluate twice on the same wrapper.
        if (firstTime)
            value.Subscribe(evaluator.Evaluate);

        return value;
    }
}
