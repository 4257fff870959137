using System;
using System.IO;
using System.Net;

/// <summary>
/// Per-request download state; data is a 16384-byte read chunk.
/// </summary>
internal sealed class DownloadState
{
  public byte[] data = new byte[16384];
  public bool aborted;
  public WebRequest request;
  public WebResponse response;
  public Stream responseStream;
  public MemoryStream stream = new MemoryStream();
  public int retry;
}
