// The DSL's lexer. A template is plain text with programs in braces: "Level {level + 1}".
// Regenerate DSLLexer.cs and DSLParser.cs (C#, ANTLR 4.7.2) with:
//   antlr4 -Dlanguage=CSharp -visitor -no-listener -o /tmp/dslgen DSLLexer.g4 DSLParser.g4
// and copy only DSLLexer.cs and DSLParser.cs here (the visitor files are kept as they are).
lexer grammar DSLLexer;

// Template text: everything outside braces. A '{' opens a program.
TEXT : ~'{'+ ;
OPEN : '{' -> pushMode(OPERAND) ;

// Inside a program, where an operand is expected: here '-' is the unary minus.
mode OPERAND;
WS : [ \t\r\n]+ -> skip ;
MINUS : '-' ;
NEG : '!' ;
LPAREN : '(' ;
O_RPAREN : ')' -> type(RPAREN), mode(OPERATOR) ;
O_CLOSE : '}' -> type(CLOSE), popMode ;
BASE : 'base' ;
TRUE : 'true' -> mode(OPERATOR) ;
FALSE : 'false' -> mode(OPERATOR) ;
NULL : 'null' -> mode(OPERATOR) ;
FUNCNAME : 'string' | 'abs' | 'leftpad' | 'float' | 'round' | 'floor' | 'ceil' | 'sfloor' | 'sceil' | 'exists' | 'empty' ;
FLOAT_NUMBER : ([0-9]+ '.' [0-9]* | '.' [0-9]+) -> mode(OPERATOR) ;
INT_NUMBER : [0-9]+ -> mode(OPERATOR) ;
// $name: a program's own variable, set by "$name = expression;".
LOCALVARIABLE : '$' ID -> mode(OPERATOR) ;
// A path in the game state: units[3].hp, uiScreens[mainmenu].active, M_Boss!rage (a cast).
VARIABLE : SEGMENT ('.' SEGMENT)* -> mode(OPERATOR) ;
// 'text': a string constant; its token holds the text without the quotes.
QUOTE : '\'' -> skip, mode(OPERATOR), pushMode(STRING) ;

// After an operand: here '-' and '+' are the binary operators.
mode OPERATOR;
R_WS : [ \t\r\n]+ -> skip ;
PLUSORMINUS : [+-] -> mode(OPERAND) ;
MULTORDIV : [*/] -> mode(OPERAND) ;
POW : '^' -> mode(OPERAND) ;
RELOP : ('==' | '!=' | '<' | '<=' | '>' | '>=') -> mode(OPERAND) ;
OR : '||' -> mode(OPERAND) ;
AND : '&&' -> mode(OPERAND) ;
QUESTION : '?' -> mode(OPERAND) ;
COLON : ':' -> mode(OPERAND) ;
COMMA : ',' -> mode(OPERAND) ;
SEMI : ';' -> mode(OPERAND) ;
ASSIGN : '=' -> mode(OPERAND) ;
RPAREN : ')' ;
CLOSE : '}' -> popMode ;

mode STRING;
STRING_TEXT : ~[']+ ;
END_QUOTE : '\'' -> skip, popMode ;

fragment ID : [a-zA-Z_] [a-zA-Z_0-9]* ;
fragment SEGMENT : (ID '!')? ID ('[' ~[\]}]* ']')? ;
