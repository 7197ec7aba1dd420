/*
 * Defines a device link that reports packet, header and data sizes, exchanges byte packets, and
 * opens and closes.
 */
namespace Dorvetec.Trinethra.ImagingApi {
  public interface IPeripheral {
    int PacketLength {
      get;
    }
    int HeaderLength {
      get;
    }
    int DataLength {
      get;
    }
    
    int Write(byte[] packet);
    int Read(byte[] packet, ref byte[] data);
    
    string BulkRead(byte[] packet);
    
    int Open();
    int Close();
  }
}
