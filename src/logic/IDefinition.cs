namespace Precise
{
	// A frame or pose definition of the World, evaluated at a time into the frame and pose databases
	public interface IDefinition
	{
		// True if the definition gives the same value at every time
		bool isPurelyStatic { get; }

		// Evaluates the definition at the time and sets the result in its database; false if it had no value
		bool Evaluate(double time);
	}
}
