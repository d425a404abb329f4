/*
 * Tests the library's parts against one shared model root: DSL templates evaluated against
 * M_TestRoot's reactive properties, model changes that reach observers only on Commit, the gzip
 * payload for the server, and text run through a stub localization provider and the text
 * formatters. The static root and its Variables are shared by every test, so a test that depends
 * on a value sets and commits it first. Evaluate subscribes before evaluating so the value pushed
 * during evaluation is captured.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

// The library keeps static state (DSL caches, property tables, the formatter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The static descriptors are what Get&lt;T&gt; takes to reach one property's observable, as the
/// commit test does with _hp and _items.
/// </summary>
public class M_TestRoot : Model
{
    public static ReactiveProperty<int> _hp = new ReactiveProperty<int>();
    public int hp { get => _hp.Get(this); set => _hp.Set(this, value); }
    public static ReactiveProperty<float> _speed = new ReactiveProperty<float>();
    public float speed { get => _speed.Get(this); set => _speed.Set(this, value); }
    public static ReactivePropertyList<int> _items = new ReactivePropertyList<int>();
    public CList<int> items { get => _items.Get(this); set => _items.Set(this, value); }
}

public class LibraryTests
{
    // The DSL binds each variable name once for the process, so every test reads one root.
    static readonly M_TestRoot root = new M_TestRoot { hp = 10, speed = 1.25f };
    /// <summary>
    /// Built over root with its type, so template names such as hp and speed read root's
    /// properties.
    /// </summary>
    static readonly Variables variables = new Variables(root, typeof(M_TestRoot));

    /// <summary>
    /// Returns null when Evaluate pushes no value to the subscriber.
    /// </summary>
    static string Evaluate(string template)
    {
        string result = null;
        var evaluator = new DSLStringEvaluator(template, variables);
        evaluator.Subscribe(value => result = value);
        evaluator.Evaluate();
        return result;
    }

    [Theory]
    [InlineData("{2 + 3 * 4 - 10 / 5 - -1}", "13")]
    [InlineData("HP {hp > 5 && !false ? 'high' : 'low'}!", "HP high!")]
    [InlineData("{round(speed * 3, 1)}", "3.8")]
    [InlineData("{$twice = hp * 2; $twice + 1}", "21")]
    [InlineData("{leftpad(hp, 4, leftpad('x', 1))}", "xx10")]
    [InlineData("{string('AbC', 0)} {string('AbC', 1)}", "AbC abc")]
    public void DslProgramEvaluatesAgainstModel(string template, string expected)
    {
        // Other tests change hp, so it is reset and committed first: with hp 10, "{$twice = hp *
        // 2; $twice + 1}" gives 21, and speed 1.25 times 3 is 3.75, rounded to one place "3.8".
        root.hp = 10;
        root.Commit();
        Assert.Equal(expected, Evaluate(template));
    }

    [Fact]
    public void DslTemplateFollowsCommittedVariable()
    {
        var seen = new List<bool>();
        var evaluator = new DSLEvaluator<bool>("{hp <= 3}", variables);
        evaluator.Subscribe(seen.Add);
        // Evaluate pushes the first value (false), then each Commit pushes the new result: hp 3
        // gives true, hp 10 false again.
        evaluator.Evaluate();
        root.hp = 3;
        root.Commit();
        root.hp = 10;
        root.Commit();
        Assert.Equal(new[] { false, true, false }, seen);
    }

    [Fact]
    public void DslSyntaxErrorIsReported()
    {
        // The constructor parses the template, so the error comes before any evaluation, with the
        // whole template in its message.
        var error = Assert.Throws<FormatException>(() => new DSLStringEvaluator("HP {hp +}", variables));
        Assert.Contains("HP {hp +}", error.Message);
    }

    [Fact]
    public void ModelChangesReachObserversOnCommit()
    {
        var hps = new List<int>();
        var counts = new List<int>();
        root.Get<int>(M_TestRoot._hp).Subscribe(hps.Add);
        root.Get<CList<int>>(M_TestRoot._items).Subscribe(list => counts.Add(list.Count));
        root.hp = 42;
        root.items.Add(7);
        // Setting a value alone notifies nobody.
        Assert.Empty(hps);
        root.Commit();
        Assert.Equal(new[] { 42 }, hps);
        Assert.Equal(new[] { 1 }, counts);
    }

    // What goes to the server is one gzip member and nothing after it: it ends with the size of the
    // text (and the byte added after it), as the format's trailer.
    [Fact]
    public void ServerPayloadEndsWithItsGzipTrailer()
    {
        // The text has 11 characters; with the closing brace added it has 12, which is the
        // trailer's size checked below.
        var payload = "{\"score\":12".GZipForServer();
        Assert.Equal("{\"score\":12}", payload.UnGZipFromServer());
        Assert.Equal(12, BitConverter.ToInt32(payload, payload.Length - 4));
    }

    /// <summary>
    /// Get falls back to the key itself when it has no text for it.
    /// </summary>
    class Language : ILocalizationProvider
    {
        readonly Dictionary<string, string> texts = new Dictionary<string, string> { { "item-sword", "Sword" } };
        public bool initialized => true;
        public string Get(string key) => texts.TryGetValue(key, out var text) ? text : key;
        public bool TryGet(string key, out string value) => texts.TryGetValue(key, out value);
        public bool HasKey(string key) => texts.ContainsKey(key);
        public void SetLanguage(string iso = null) { }
        public void Switch() { }
        public void Subscribe(Action<string> action) { }
        public void Unsubscribe(Action<string> action) { }
        public Dictionary<string, string> GetLanguageNames() => null;
    }

    [Fact]
    public void TextFormatsThroughLocalizationAndPercentFormatters()
    {
        UnityEngine.UnityPlayer.RunInitializeOnLoadMethods(typeof(TextUtils).Assembly);
        BaseServices.Instance = new BaseServices();
        BaseServices.Language = new Language();
        var vars = new Dictionary<string, object> { { "item", "sword" }, { "bonus", 20 } };
        // bonus 20 reads as 1.2 through mult and 1.25 through mult(down); item sword becomes the
        // key item-sword, which the stub maps to Sword.
        var text = TextUtils.HandleText("<accent>{item:loc:item-{}}</accent> x{bonus:mult:{}}, {bonus:mult(down):once|{} times}", out var ok, vars);
        Assert.True(ok);
        Assert.Equal("<color=#d99e6a>Sword</color> x1.2, 1.25 times", text);
    }
}
