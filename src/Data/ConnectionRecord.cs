namespace Data
{
	/// <summary>
	/// A struct, so assignment copies all seven fields; unset fields are null.
	/// </summary>
	public struct ConnectionRecord
	{
		public string Text1;
		public string Text2;
		public string Text3;
		public string Text4;
		public string Text5;
		public string Text6;
		public string Text7;
	}
}
