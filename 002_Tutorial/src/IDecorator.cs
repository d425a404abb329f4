/// <summary>
/// Wraps a decorated object, exposed covariantly, and can disable itself or unchain its child
/// decorator.
/// </summary>
public interface IDecorator<out TDecorated> {
	TDecorated Decorated { get; }

	void Disable();

	void UnchainChildDecorator();
}
