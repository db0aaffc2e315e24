namespace online.client.bootstrap
{
	/// <summary>
	/// One file of a multipart form post: the form field it goes in, its file name and its bytes.
	/// </summary>
	public class MultipartFileUpload
	{
		public string FormDataName;
		public string Filename;
		public byte[] Bytes;
	}
}
