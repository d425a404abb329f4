// The DSL's parser: see DSLLexer.g4 for the template syntax and how to regenerate DSLParser.cs.
// A program is "{statement; ... expression}"; DSLVisitor evaluates the tree.
parser grammar DSLParser;
options { tokenVocab = DSLLexer; }

template : (TEXT | program)* ;
program : OPEN statement* expression CLOSE ;
statement : (assignment | baseSetter) SEMI ;
// base 'units[3]'; makes the variables after it read units[3].<name>; base null; ends that.
baseSetter : BASE (stringConstant | NULL) ;
assignment : LOCALVARIABLE ASSIGN expression ;
expression : ternaryExpression ;
ternaryExpression : orExpression (QUESTION orExpression COLON orExpression)? ;
orExpression : andExpression (OR andExpression)* ;
andExpression : equation (AND equation)* ;
equation : additiveExpression (RELOP additiveExpression)? ;
additiveExpression : multiplyingExpression (PLUSORMINUS multiplyingExpression)* ;
multiplyingExpression : powExpression (MULTORDIV powExpression)* ;
powExpression : negatedExpression (POW negatedExpression)* ;
negatedExpression : NEG negatedExpression | signedAtom ;
signedAtom : MINUS signedAtom | atom ;
atom : number | boolConstant | stringConstant | variable | localVariable | func | LPAREN expression RPAREN ;
number : FLOAT_NUMBER | INT_NUMBER ;
localVariable : LOCALVARIABLE ;
variable : VARIABLE ;
// round(x, 2): the first expression is the value the function applies to; empty() gives "".
func : FUNCNAME LPAREN (expression (COMMA expression)*)? RPAREN ;
boolConstant : TRUE | FALSE ;
stringConstant : STRING_TEXT ;
