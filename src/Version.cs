/*
 * Build identifiers: a numeric version, a revision string and a build timestamp.
 */
namespace Explorer {
	public static class Version {
		public static int version = 5007;
		public static string rev = "138-g035b000-production";
		public static string date = "Mon, Dec 16, 2013  2:26:40 PM";

    }
}
