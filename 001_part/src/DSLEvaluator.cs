using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Antlr4.Runtime;

/// <summary>
/// Parses a DSL template once and evaluates it against the game state's Variables. A template is
/// text with programs in braces, "HP {hp}/{maxHp}" (see DSLLexer.g4); a template that is a single
/// program gives that program's value with its own type. Evaluate runs again whenever a variable
/// the template reads changes.
/// </summary>
public abstract class DSLEvaluator
{
    protected readonly DSLParser.TemplateContext tree;
    protected readonly DSLVisitor visitor;
    protected readonly Variables variables;

    protected DSLEvaluator(string template, Variables variables)
    {
        this.variables = variables;
        // Each evaluator has its own tree: the visitor subscribes the evaluator that first visits
        // a variable node.
        tree = Parse(template);
        visitor = new DSLVisitor(this, variables);
    }

    public abstract void Evaluate();

    /// <summary>Parses a template; a syntax error throws a FormatException naming every error.</summary>
    public static DSLParser.TemplateContext Parse(string template)
    {
        var errors = new ErrorListener();
        var lexer = new DSLLexer(new AntlrInputStream(template));
        lexer.RemoveErrorListeners();
        lexer.AddErrorListener(errors);
        var tokens = new CommonTokenStream(lexer);
        var parser = new DSLParser(tokens);
        parser.RemoveErrorListeners();
        parser.AddErrorListener(errors);
        var tree = parser.template();
        if (tokens.LA(1) != TokenConstants.EOF)
            errors.Add(tokens.LT(1).Line, tokens.LT(1).Column, $"unexpected '{tokens.LT(1).Text}'");
        if (errors.messages.Count > 0)
            throw new FormatException($"DSL syntax error in \"{template}\": {string.Join("; ", errors.messages)}");
        return tree;
    }

    /// <summary>Replaces each "{name}" of vars in the template by its value, before parsing.</summary>
    public static string InterpolateTemplate(string template, IDictionary<string, string> vars)
    {
        foreach (var kvp in vars)
            template = template.Replace("{" + kvp.Key + "}", kvp.Value);
        return template;
    }

    /// <summary>One shared evaluator per template (and Variables) and result type.</summary>
    public static DSLEvaluator<T> Get<T>(string template, Variables variables)
    {
        if (!Shared<T>.evaluators.TryGetValue(template, out var evaluator) || evaluator.variables != variables)
            Shared<T>.evaluators[template] = evaluator = new DSLEvaluator<T>(template, variables);
        return evaluator;
    }

    static class Shared<T>
    {
        public static readonly Dictionary<string, DSLEvaluator<T>> evaluators = new Dictionary<string, DSLEvaluator<T>>();
    }

    class ErrorListener : IAntlrErrorListener<int>, IAntlrErrorListener<IToken>
    {
        public readonly List<string> messages = new List<string>();
        public void Add(int line, int column, string msg) => messages.Add($"{line}:{column} {msg}");
        public void SyntaxError(TextWriter output, IRecognizer recognizer, int offendingSymbol, int line, int charPositionInLine, string msg, RecognitionException e) => Add(line, charPositionInLine, msg);
        public void SyntaxError(TextWriter output, IRecognizer recognizer, IToken offendingSymbol, int line, int charPositionInLine, string msg, RecognitionException e) => Add(line, charPositionInLine, msg);
    }
}

/// <summary>Evaluates a template to a T and hands it to the subscribers.</summary>
public class DSLEvaluator<T> : DSLEvaluator
{
    event Action<T> OnValue;

    public DSLEvaluator(string template, Variables variables) : base(template, variables) { }

    public void Subscribe(Action<T> action) => OnValue += action;
    public void Unsubscribe(Action<T> action) => OnValue -= action;

    public override void Evaluate()
    {
        var value = Convert(visitor.Visit(tree));
        OnValue?.Invoke(value);
    }

    /// <summary>A value of another type converts when it can (an int template for a float).</summary>
    protected virtual T Convert(DSLValue value) => value switch
    {
        null => default,
        IDSLValue<T> typed => typed.GetValue(),
        DSLInt i => (T)System.Convert.ChangeType(i.value, typeof(T), CultureInfo.InvariantCulture),
        DSLFloat f => (T)System.Convert.ChangeType(f.value, typeof(T), CultureInfo.InvariantCulture),
        _ => throw new InvalidCastException($"DSL value {value.GetType().Name} is not a {typeof(T).Name}"),
    };
}

/// <summary>Evaluates a template to text: a value of any type gives its string.</summary>
public class DSLStringEvaluator : DSLEvaluator<string>
{
    public DSLStringEvaluator(string template, Variables variables) : base(template, variables) { }

    protected override string Convert(DSLValue value) => value?.ToString();
}

namespace PribeTor
{
    /// <summary>The same evaluator, under the namespace the reactive views name it by.</summary>
    public abstract class DSLEvaluator : global::DSLEvaluator
    {
        DSLEvaluator() : base(null, null) { }
    }
}
