/// <summary>
/// Easing curve names; each Out or InOut member equals its In counterpart plus 100 or 200.
/// </summary>
public enum Easing {
	//In
	Linear,
	InQuad,
	InCubic,
	InQuart,
	InQuint,
	InSine,
	InExpo,
	InCirc,

	// Out
	OutQuad = 100 + InQuad,
	OutCubic,
	OutQuart,
	OutQuint,
	OutSine,
	OutExpo,
	OutCirc,

	// InOut
	InOutQuad = 200 + InQuad,
	InOutCubic,
	InOutQuart,
	InOutQuint,
	InOutSine,
	InOutExpo,
	InOutCirc
}
