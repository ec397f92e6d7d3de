// Stand-in for the NativeShare plug-in, outside code that opens Android's share sheet (not in this
// repository): prints and records in StandInLog ("NativeShare: ...") what would have been shared.
public static class NativeShare
{
	public static void Share(string filePath, string subject, string text, bool showChooser, string packageName, int type)
	{
		StandInLog.Record("NativeShare", "share " + filePath + " (type " + type + ", subject '" + subject + "', text '" + text
			+ "', chooser " + showChooser + ", package " + packageName + ")");
	}
}
