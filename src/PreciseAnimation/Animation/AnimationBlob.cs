/*
 * Abstract base for time-keyed animation data. The constructor reads header key/value lines, then
 * decodes a fixed count of binary records through a subclass hook. GetStraddleDataPoints finds the
 * two samples that bracket a time and the blend factor between them, which subclasses use for
 * interpolation.
 */
namespace Precise.Animation {

	using System.Globalization;
	using System.IO;

	public abstract class AnimationBlob : DataBlob {
		public int naifId;
		public int dataPointCount;
		public double startTime;
		public double endTime;
		public string frame = string.Empty;
		public DataPoint[] dataPoints;

		public AnimationBlob(Stream stream)
			: base(stream) {
			// Each header is matched by its quoted key prefix and the rest of the line is parsed.
			// Unknown keys are ignored, and a missing data_point_count leaves zero records.
			foreach (string str in this.headers) {
				if (str.StartsWith("'naif_id',"))
					this.naifId = int.Parse(str.Remove(0, "'naif_id',".Length));
				else if (str.StartsWith("'frame',"))
					this.frame = str.Remove(0, "'frame',".Length);
				else if (str.StartsWith("'data_point_count',"))
					this.dataPointCount = int.Parse(str.Remove(0, "'data_point_count',".Length));
				else if (str.StartsWith("'start_time_j2000',"))
					this.startTime = double.Parse(str.Remove(0, "'start_time_j2000',".Length), CultureInfo.InvariantCulture);
				else if (str.StartsWith("'end_time_j2000',"))
					this.endTime = double.Parse(str.Remove(0, "'end_time_j2000',".Length), CultureInfo.InvariantCulture);
			}
			this.dataPoints = new DataPoint[this.dataPointCount];
			MemoryStream input = new MemoryStream(this.data);
			BinaryReader binReader = new BinaryReader((Stream)input);
			// The abstract parser runs inside the base constructor, before any subclass
			// constructor body, so overrides must not depend on subclass fields.
			for (int index = 0; index < this.dataPointCount; ++index)
				this.dataPoints[index] = this.ParseDataPointFromBinaryStream(binReader);
		}

		/// <summary>
		/// Requires at least one point, with times in ascending order. Example: with times 0, 10
		/// and 20, time 15 gives before 10, after 20 and lerpValue 0.5; a time before 0, or from 20
		/// on, returns the end point as both outputs.
		/// </summary>
		public void GetStraddleDataPoints(double time, out double lerpValue, out DataPoint beforeDataPoint, out DataPoint afterDataPoint) {
			if (time < this.dataPoints[0].time) {
				lerpValue = 1.0;
				beforeDataPoint = this.dataPoints[0];
				afterDataPoint = this.dataPoints[0];
			} else if (time >= this.dataPoints[this.dataPoints.Length - 1].time) {
				lerpValue = 0.0;
				beforeDataPoint = this.dataPoints[this.dataPoints.Length - 1];
				afterDataPoint = this.dataPoints[this.dataPoints.Length - 1];
			} else {
				int index = 1;
				for (int i = 0; i < this.dataPoints.Length; i++) {
					if (this.dataPoints[i].time > time) {
						index = i;
						break;
					}
				}
				beforeDataPoint = this.dataPoints[index - 1];
				afterDataPoint = this.dataPoints[index];
				lerpValue = (time - beforeDataPoint.time) / (afterDataPoint.time - beforeDataPoint.time);
			}
		}

		public abstract DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader);
	}
}
