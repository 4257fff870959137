using System;
using System.IO;
using System.Net;

/// <summary>
/// Per-request download state; Buffer is a 16384-byte read chunk.
/// </summary>
internal sealed class DownloadState
{
  public byte[] Buffer = new byte[16384];
  public bool IsActive;
  public WebRequest Request;
  public WebResponse Response;
  public Stream Stream;
  public MemoryStream MemoryBuffer = new MemoryStream();
  public int Position;
}
