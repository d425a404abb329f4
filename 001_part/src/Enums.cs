/*
 * Declares comparison operators and interaction sources as single-bit flags that combine, e.g.
 * Less | Equal, plus a plain list of value kinds.
 */
using System;
[Flags]
public enum Relop {
	None = 0,
	Equal = 1 << 0,
	NotEqual = 1 << 1,
	Less = 1 << 2,
	LessOrEqual = 1 << 3,
	Greater = 1 << 4,
	GreaterOrEqual = 1 << 5
}
public enum SimpleType {
	_int, _float, _bool, _string, _nullable, _enum 
}
[Flags]
public enum InteractableBits {
	None = 0,
	Self = 1 << 0,
	Other = 1 << 1,
	Parent = 1 << 2,
	Mouse = 1 << 3,
	Navigate = 1 << 4,
	Click = 1 << 5,
	Scroll = 1 << 6
}
