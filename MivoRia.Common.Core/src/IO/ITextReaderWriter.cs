namespace MivoRia.Common.Core.IO
{
	// These are in one file so that it's easy to keep them consistent
	public interface ITextReader
	{
		 /// <summary>
		 /// Both directions take a TextFile, so one type serves reading and writing.
		 /// </summary>
		 void Read(TextFile reader);
	}
	
	public interface ITextWriter
	{
		 void Write(TextFile writer);
	}
}
