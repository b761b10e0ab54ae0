// Stand-in for the IrDA link and the stations in range: there is no IrDA here.
// The stations are the files listed in the environment variable IRDA_STATIONS (separated by the
// path separator); each file holds one station's memory, so what one run writes a later run reads.
// A listed file that does not exist is created as a blank RP#02 station.
// File layout (little endian): 0-19 info reply; segments 1..9 of 512 bytes at 20 + 512(k-1);
// segment 256 (128 bytes) at 4628; segment 512 (128 bytes) at 4756; 64 calibration words at 4884.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

namespace IrDANet
{
  public class IrDASocket : Component
  {
    public class DeviceInfo
    {
      public int irdaDeviceID;
      public string irdaDeviceName;
    }

    public class DeviceList
    {
      public int numDevice;
      public DeviceInfo[] Device;
    }

    const int Seg256 = 4628, Seg512 = 4756, Words = 4884, Size = 5012;

    public string ServiceName = "";
    private string file = null;
    private volatile bool run = false;
    private readonly Queue<byte[]> packets = new Queue<byte[]>();
    private byte[] channel = null;

    public IrDASocket( IContainer container )
    {
      container.Add( this );
    }

    static string[] Stations()
    {
      string list = Environment.GetEnvironmentVariable( "IRDA_STATIONS" );
      if ( string.IsNullOrEmpty( list ) )
      {
        return new string[0];
      }
      return list.Split( new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries );
    }

    static byte[] BlankStation( int position )
    {
      byte[] mem = new byte[Size];
      for ( int i = 20; i < Words; i++ )
      {
        mem[i] = 0xFF;
      }
      mem[0] = 0x81;
      Encoding.ASCII.GetBytes( "RP#02" ).CopyTo( mem, 1 );
      int serial = 1000 + position;
      mem[6] = (byte)serial;
      mem[7] = (byte)( serial >> 8 );
      mem[10] = 145;
      mem[12] = 174;
      mem[20 + 0xF8] = 9;
      mem[20 + 0xF9] = 0;
      return mem;
    }

    public static DeviceList GetDeviceList( out int error )
    {
      string[] files = Stations();
      DeviceList list = new DeviceList();
      list.numDevice = files.Length;
      list.Device = new DeviceInfo[files.Length];
      for ( int i = 0; i < files.Length; i++ )
      {
        try
        {
          if ( !File.Exists( files[i] ) )
          {
            File.WriteAllBytes( files[i], BlankStation( i ) );
          }
          using ( File.Open( files[i], FileMode.Open, FileAccess.ReadWrite ) ) { }
        }
        catch ( Exception )
        {
          error = 2;
          return null;
        }
        list.Device[i] = new DeviceInfo();
        list.Device[i].irdaDeviceID = i + 1;
        list.Device[i].irdaDeviceName = Path.GetFileNameWithoutExtension( files[i] );
      }
      error = 0;
      return list;
    }

    public bool Connect( int id )
    {
      string[] files = Stations();
      if ( id < 1 || id > files.Length || !File.Exists( files[id - 1] ) )
      {
        return false;
      }
      file = files[id - 1];
      lock ( packets )
      {
        packets.Clear();
        run = true;
      }
      return true;
    }

    public bool IsRun
    {
      get { return run; }
    }

    public void Close()
    {
      lock ( packets )
      {
        run = false;
        Monitor.PulseAll( packets );
      }
    }

    /// <summary>Blocks until the station answers; null once the link is closed.</summary>
    public byte[] Recv()
    {
      lock ( packets )
      {
        while ( run && packets.Count == 0 )
        {
          Monitor.Wait( packets );
        }
        return run ? packets.Dequeue() : null;
      }
    }

    /// <summary>Hands a request to the station, which answers a few milliseconds later.</summary>
    public int Send( byte[] data )
    {
      if ( !run )
      {
        return -1;
      }
      byte[] request = (byte[])data.Clone();
      new Thread( delegate()
      {
        Thread.Sleep( 5 );
        List<byte[]> answers = Answer( request );
        lock ( packets )
        {
          foreach ( byte[] a in answers )
          {
            packets.Enqueue( a );
          }
          Monitor.PulseAll( packets );
        }
      } ).Start();
      return data.Length;
    }

    /// <summary>Offset and length of a segment in the station file, or -1.</summary>
    static int Segment( int seg, out int len )
    {
      len = 512;
      if ( seg >= 1 && seg <= 9 )
      {
        return 20 + 512 * ( seg - 1 );
      }
      len = 128;
      if ( seg == 256 )
      {
        return Seg256;
      }
      if ( seg == 512 )
      {
        return Seg512;
      }
      return -1;
    }

    static bool Erased( byte[] mem, int off, int len )
    {
      for ( int i = off; i < off + len; i++ )
      {
        if ( mem[i] != 0xFF )
        {
          return false;
        }
      }
      return true;
    }

    List<byte[]> Answer( byte[] r )
    {
      List<byte[]> res = new List<byte[]>();
      byte[] fail = new byte[] { 0xFF };
      byte[] mem = File.ReadAllBytes( file );
      int len, off = r.Length >= 4 ? Segment( r[2] + r[3] * 256, out len ) : Segment( -1, out len );
      byte[] head = r.Length >= 4 ? new byte[] { (byte)( r[0] | 0x80 ), 0, r[2], r[3] } : null;
      switch ( r[0] )
      {
        case 0x01:
          if ( r.Length != 7 )
          {
            break;
          }
          byte[] info = new byte[20];
          Array.Copy( mem, info, 20 );
          res.Add( info );
          return res;

        case 0x02:
          if ( off < 0 )
          {
            break;
          }
          byte[] seg = new byte[4 + len];
          head.CopyTo( seg, 0 );
          Array.Copy( mem, off, seg, 4, len );
          res.Add( seg );
          return res;

        case 0x03:
          if ( off < 0 || r.Length < 4 + len )
          {
            break;
          }
          Array.Copy( r, 4, mem, off, len );
          File.WriteAllBytes( file, mem );
          res.Add( head );
          return res;

        case 0x04:
          if ( off < 0 )
          {
            break;
          }
          for ( int i = off; i < off + len; i++ )
          {
            mem[i] = 0xFF;
          }
          File.WriteAllBytes( file, mem );
          res.Add( head );
          return res;

        case 0x05:
          bool h256 = !Erased( mem, Seg256, 128 ), h512 = !Erased( mem, Seg512, 128 );
          if ( h256 && !h512 )
          {
            mem[9] |= 0x01;
          }
          else if ( h512 && !h256 )
          {
            mem[9] &= 0xFE;
          }
          File.WriteAllBytes( file, mem );
          res.Add( new byte[] { 0x85 } );
          return res;

        case 0x06:
          int address = r.Length == 4 ? r[2] + r[3] * 256 : 64;
          if ( address > 63 )
          {
            break;
          }
          res.Add( new byte[] { 0x86, 0, r[2], r[3], mem[Words + 2 * address], mem[Words + 2 * address + 1] } );
          return res;

        case 0x07:
          int n = r.Length >= 2 ? r[1] : 0;
          if ( r.Length != n + 2 || n > 128 )
          {
            break;
          }
          Array.Copy( r, 2, mem, Words, n );
          File.WriteAllBytes( file, mem );
          res.Add( new byte[] { 0x87, (byte)n } );
          byte[] hk = new byte[n + 2];
          hk[0] = 0x08;
          hk[1] = (byte)n;
          Array.Copy( mem, Words, hk, 2, n );
          res.Add( hk );
          return res;

        case 0x09:
          if ( r.Length != 17 )
          {
            break;
          }
          channel = r;
          res.Add( new byte[] { 0x89 } );
          return res;
      }
      res.Add( fail );
      return res;
    }
  }
}
