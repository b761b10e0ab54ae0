using System;
using System.Text;

namespace IrDANet
{
  /// <summary>
  /// Описание устройства ГАЦ, построенное по ответу на запрос информации.
  /// </summary>
  public class GACDevice
  {
    /// <summary>
    /// Идентификатор IrDA устройства.
    /// </summary>
    public int DeviceID = -1;
    /// <summary>
    /// Имя IrDA устройства.
    /// </summary>
    public string Name = "";
    /// <summary>
    /// Сокет для работы с устройством.
    /// </summary>
    public GACSocket Sock = null;
    /// <summary>
    /// Имя программы станции (байты 1-5 ответа).
    /// </summary>
    public readonly string PName;
    /// <summary>
    /// Серийный номер (байты 6-7).
    /// </summary>
    public readonly int Serial;
    /// <summary>
    /// Параметры станции (байты 8-9).
    /// </summary>
    public readonly int Params;
    /// <summary>
    /// Нижняя и верхняя частоты диапазона станции в МГц (байты 10-11, 12-13).
    /// </summary>
    public readonly int MinFreq, MaxFreq;

    /// <summary>
    /// Разбор ответа на запрос информации (0x81, 20 байт).
    /// </summary>
    /// <param name="info">Ответ станции.</param>
    public GACDevice( byte[] info )
    {
      PName = Encoding.ASCII.GetString( info, 1, 5 );
      Serial = info[6] + info[7] * 256;
      Params = info[8] + info[9] * 256;
      MinFreq = info[10] + info[11] * 256;
      MaxFreq = info[12] + info[13] * 256;
    }

    /// <summary>
    /// Проверка, что диапазон (в МГц) не ниже Base (в Гц) и лежит в диапазоне станции.
    /// </summary>
    /// <param name="Base">Нижняя допустимая частота в Гц.</param>
    /// <param name="range">Частоты диапазона в МГц.</param>
    /// <returns>true если диапазон допустим.</returns>
    public bool TestDiap( int Base, int[] range )
    {
      foreach ( int f in range )
      {
        long hz = f * 1000000L;
        if ( hz < Base || hz < MinFreq * 1000000L || hz > MaxFreq * 1000000L )
        {
          return false;
        }
      }
      return true;
    }

    public override string ToString()
    {
      return PName + " №" + Serial.ToString() + ", диапазон " + MinFreq.ToString() + "-" + MaxFreq.ToString() + " МГц";
    }
  } // class GACDevice
} // namespace IrDANet
