namespace Explorer.Document.Data
{
	// A value a slider or jog dial shows (GetData, given the control's current value) and sets (SetData).
	public interface IValueDataSource
	{
		float GetData(float value);

		void SetData(float value);
	}
}
