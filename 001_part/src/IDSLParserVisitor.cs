/*
 * Typed visitor over the DSL parse tree: each method receives one parser rule context and returns
 * a Result type chosen by the implementer. The expression methods run from ternary through or,
 * and, equation, additive, multiplying, pow, negated and signed atom down to atom, followed by
 * leaf forms for numbers, variables, calls and constants.
 */
using Antlr4.Runtime.Tree;

/// <summary>
/// Inheriting the ANTLR IParseTreeVisitor adds the generic Visit and VisitChildren entry points, so
/// any tree node can be dispatched to these methods.
/// </summary>
public interface IDSLParserVisitor<Result> : IParseTreeVisitor<Result>
{
	Result VisitTemplate(DSLParser.TemplateContext context);
	Result VisitProgram(DSLParser.ProgramContext context);
	Result VisitStatement(DSLParser.StatementContext context);
	Result VisitBaseSetter(DSLParser.BaseSetterContext context);
	Result VisitAssignment(DSLParser.AssignmentContext context);
	Result VisitExpression(DSLParser.ExpressionContext context);
	Result VisitTernaryExpression(DSLParser.TernaryExpressionContext context);
	Result VisitOrExpression(DSLParser.OrExpressionContext context);
	Result VisitAndExpression(DSLParser.AndExpressionContext context);
	Result VisitEquation(DSLParser.EquationContext context);
	Result VisitAdditiveExpression(DSLParser.AdditiveExpressionContext context);
	Result VisitMultiplyingExpression(DSLParser.MultiplyingExpressionContext context);
	Result VisitPowExpression(DSLParser.PowExpressionContext context);
	Result VisitNegatedExpression(DSLParser.NegatedExpressionContext context);
	Result VisitSignedAtom(DSLParser.SignedAtomContext context);
	Result VisitAtom(DSLParser.AtomContext context);
	Result VisitNumber(DSLParser.NumberContext context);
	Result VisitLocalVariable(DSLParser.LocalVariableContext context);
	Result VisitVariable(DSLParser.VariableContext context);
	Result VisitFunc(DSLParser.FuncContext context);
	Result VisitBoolConstant(DSLParser.BoolConstantContext context);
	Result VisitStringConstant(DSLParser.StringConstantContext context);
}
