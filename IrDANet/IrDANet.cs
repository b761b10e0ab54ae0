using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Timers;

namespace IrDANet
{

  /// <summary>
  /// Компонента объединяющая устройства ГАЦ.
  /// </summary>
  [ToolboxBitmap( typeof(GACProcessor), "GACProcessor.bmp" )]
  public class GACProcessor:System.ComponentModel.Component
  {
    /// <summary>
    /// Событие на завершения поиска устройств.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="Number">Общее кол-во устройств.</param>
    /// <param name="newNumber">Кол-во новых устройств.</param>
    /// <param name="oldNumber">кол-во потеряных устройств</param>
    public delegate void eSearchCompleted( object sender, int Number, int newNumber, int oldNumber );
    /// <summary>
    /// Событие на смену состояния обнаруженного устройства.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="dev">Устройство.</param>
    public delegate void eChangeGAC( object sender, GACDevice dev );
    /// <summary>
    /// Событие ошибки инициализации winsock.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="code">Код WSAGetLastError.</param>
    /// <param name="mes">Текст ошибки.</param>
    public delegate void eError( object sender, int code, string mes );
    private int flag;
    /// <summary>
    /// Поток поиска ГАЦ устройств.
    /// </summary>
    private Thread searchThread = null;
    /// <summary>
    /// Хэш таблица с описаниями ГАЦ устройств.
    /// </summary>
    private Hashtable gacDevices = new Hashtable();
    /// <summary>
    /// Хэш таблица с описаниями всех устройств.
    /// </summary>
    private Hashtable allDevices = new Hashtable();
    private Container components = null;
    /// <summary>
    /// Временный объекст для передачи параметров в потоке.
    /// </summary>
    private GACDevice gd;
    private eSearchCompleted searchpars = null;
    private eChangeGAC newpars = null;
    private eChangeGAC lostpars = null;
    private eError errorpars = null;

    public GACProcessor( IContainer container )
    {
      ///
      /// Необходимо для поддержки конструктора компонентов (windows.forms)
      ///
      container.Add( this );
      InitializeComponent();
    }

    public GACProcessor()
    {
      ///
      /// Необходимо для поддержки конструктора компонентов (windows.forms)
      ///
      InitializeComponent();
    }

    /// <summary>
    /// Освободить все используемые ресурсы.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing )
      {
        if ( components != null )
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
    }
    #endregion

    /// <summary>
    /// Разовый поиск устройств.
    /// </summary>
    /// <returns>0 если норма.</returns>
    public int Search()
    {
      // Only one search runs at a time. A second call while searching returns -1 without starting
      // another thread.
      if ( searchThread != null )
      {
        return -1;
      }
      searchThread = new Thread( new ThreadStart( SearchThread ) );
      searchThread.Name = "GACSearch";
      searchThread.Priority = ThreadPriority.AboveNormal;
      searchThread.Start();
      return 0;
    }

    /// <summary>
    /// Очистить все таблицы.
    /// </summary>
    public void Clear()
    {
      // Clear blocks the caller until any running search has finished, so the tables are not
      // cleared in the middle of a search.
      while ( searchThread != null )
      {
        Thread.Sleep( 10 );
      }
      allDevices.Clear();
      gacDevices.Clear();
    }

    private void SearchThread()
    {
      int number = 0;
      int lost = 0;
      int IrDAError;
      IrDASocket.DeviceList dev;
      dev = IrDASocket.GetDeviceList( out IrDAError );

      if ( dev == null )
      {
        // Ошибка winsock
        if ( errorpars != null )
        {
          // Code 1 means winsock initialization failed and code 2 means socket creation failed.
          // Other codes are passed on with their number in the text.
          if ( IrDAError == 1 )
          {
            errorpars( this, IrDAError, "Ошибка инициализации winsock библиотеки." );
          }
          else
          {
            if ( IrDAError == 2 )
            {
              errorpars( this, IrDAError, "Ошибка инициализации socket." );
            }
            else
            {
              errorpars( this, IrDAError, "Ошибка инициализации winsock.(" + IrDAError.ToString() + ")" );
            }
          }
        }
        // searchThread is cleared on every exit path so that IsSearch and Search work again
        // afterwards.
        searchThread = null;
        return ;
      }

      // Таблица для не известных устройств.
      Hashtable newTab = new Hashtable( dev.numDevice );
      // Таблица для ГАЦ устройств.
      Hashtable gacTab = new Hashtable();
      // Обработаем обнаруженные устройств.
      for ( int i = 0; i < dev.numDevice; i++ )
      {
        // Devices seen in an earlier search are not probed again. Only identifiers missing from
        // allDevices are opened and asked for info.
        if ( allDevices[dev.Device[i].irdaDeviceID] != null )
        {
          // Устройство обнаружено.
          newTab[dev.Device[i].irdaDeviceID] = allDevices[dev.Device[i].irdaDeviceID];
        }
        else
        {
          // Новые устройства
          // Присоединим устройство к хэш-таблице для устройств.
          newTab[dev.Device[i].irdaDeviceID] = dev.Device[i];
          // Проверим это устройство на ГАЦ.
          GACSocket sk = new GACSocket();
          // Добавим метод на событие новое изменение потока сокета.
          sk.ConnectCompleted += new GACSocket.eConnectCompleted( SockConected );
          // Добавим метод на событие закрытия сокета.
          sk.Closed += new GACSocket.eConnectCompleted( SockClosed );
          // Добавим метод на событие получения информации от станции.
          sk.OnGetInfo += new GACSocket.eInfo( SockGetInfo );
          bool isnew = false;
          // flag is a handshake with the socket event handlers. 1 or 2 means the connect succeeded
          // or failed, 3 or 4 means info was received or refused, and 5 or 6 means the close
          // succeeded or failed. Each wait loop spins until flag reaches the next stage.
          flag = 0;
          if ( sk.Connect( dev.Device[i].irdaDeviceID ) == 0 )
          {
            // This wait has no timeout. It relies on ConnectCompleted always being raised, which
            // ConnectThread does on both success and failure.
            while ( flag < 1 )
            {
              Thread.Sleep( 1 );
            }
            if ( flag == 1 )
            {
              if ( sk.GetInfo() == 0 )
              {
                // GetInfo always ends in 3 or 4, either from a reply or from the timer. That lets
                // this loop stop after at most about TimeOut milliseconds once the send has
                // succeeded.
                while ( flag < 3 )
                {
                  Thread.Sleep( 1 );
                }
                if ( flag == 3 )
                {
                  // Устройство описано.
                  isnew = true;
                  // gd is the device that SockGetInfo stored from the info reply. It is completed
                  // here with the IrDA identifier and name before being stored.
                  gd.DeviceID = dev.Device[i].irdaDeviceID;
                  gd.Name = dev.Device[i].irdaDeviceName;
                  gacDevices[dev.Device[i].irdaDeviceID] = gd;
                  number++;
                }
              }
              // The probe socket is closed even when the info request failed, so the device is not
              // held open. The same socket object is still handed out with the new-device event.
              if ( sk.Close() == 0 )
              {
                while ( flag < 5 )
                {
                  Thread.Sleep( 1 );
                }
              }
            }
          }
          // Удаляем обработчики
          sk.ConnectCompleted -= new GACSocket.eConnectCompleted( SockConected );
          sk.Closed -= new GACSocket.eConnectCompleted( SockClosed );
          sk.OnGetInfo -= new GACSocket.eInfo( SockGetInfo );
          if ( isnew )
          {
            isnew = false;
            gd.Sock = sk;
            if ( newpars != null )
            {
              newpars( this, gd );
            }
          }
        }
      }
      // Обработаем старые устройства.
      foreach ( int id in gacDevices.Keys )
      {
        // Если устройство старое.
        if ( newTab[id] == null )
        {
          lost++;
          if ( lostpars != null )
          {
            lostpars( this, gacDevices[id] as GACDevice );
          }
        }
        else
        {
          // Скопируем обнаруженные.
          gacTab[id] = gacDevices[id];
        }
      }
      // Перезапишим хеш таблицы.
      gacDevices = gacTab;
      allDevices = newTab;
      if ( searchpars != null )
      {
        searchpars( this, gacDevices.Count, number, lost );
      }
      // Завершаем поток
      searchThread = null;
    }

    /// <summary>
    /// Получение нового состояние сокета.
    /// </summary>
    /// <param name="sender">Объект вызывший событие.</param>
    /// <param name="res">Новое состояние сокета.</param>
    private void SockConected( object sender, bool res )
    {
      if ( res )
      {
        flag = 1;
      }
      else
      {
        flag = 2;
      }
    }

    /// <summary>
    /// Сокет закрылся.
    /// </summary>
    /// <param name="sender">Объект вызывший событие.</param>
    /// <param name="res">Результат закрытия.</param>
    private void SockClosed( object sender, bool res )
    {
      if ( res )
      {
        flag = 5;
      }
      else
      {
        flag = 6;
      }
    }

    /// <summary>
    /// Обработчик информации от станции.
    /// </summary>
    /// <param name="sender">Объект вызвавший метод.</param>
    /// <param name="dev">Информация от станции.</param>
    private void SockGetInfo( object sender, GACDevice dev )
    {
      if ( dev != null )
      {
        gd = dev;
        flag = 3;
      }
      else
      {
        flag = 4;
      }
    }

    /// <summary>
    /// Событие на завершения поиска устройств.<br>
    /// Параметры: объект генерирующий событие, общее кол-во устройств, кол-во новых устройств, кол-во потеряных устройств</br><br>Delegate type: GACProcessor.eSearchCompleted</br>
    /// </summary>
    [Category( "Search Device" ), Description( "Search Completed." )]
    public event eSearchCompleted SearchCompleted
    {
      add
      {
        searchpars += value;
      }
      remove
      {
        searchpars -= value;
      }
    }

    /// <summary>
    /// Событие на смену состояния обнаруженного устройства.<br>
    /// Параметры: объект генерирующий событие, устройство.</br><br>Delegate type: GACProcessor.eChangeGAC</br>
    /// </summary>
    [Category( "Search Device" ), Description( "GAC Device found." )]
    public event eChangeGAC NewGACDevice
    {
      add
      {
        newpars += value;
      }
      remove
      {
        newpars -= value;
      }
    }

    /// <summary>
    /// Событие на смену состояния обнаруженного устройства.<br>
    /// Параметры: объект генерирующий событие, устройство.</br><br>Delegate type: GACProcessor.eChangeGAC</br>
    /// </summary>
    [Category( "Search Device" ), Description( "GAC Device loosed." )]
    public event eChangeGAC LoosedGACDevice
    {
      add
      {
        lostpars += value;
      }
      remove
      {
        lostpars -= value;
      }
    }

    /// <summary>
    /// Событие ошибки winsock.<br>
    /// Параметры: объект генерирующий событие, код ошибки, текст ошибки.</br><br>Delegate type: GACProcessor.eError</br>
    /// </summary>
    [Category( "Search Device" ), Description( "Error winsock." )]
    public event eError Error
    {
      add
      {
        errorpars += value;
      }
      remove
      {
        errorpars -= value;
      }
    }

    /// <summary>
    /// Свойство возвращает устройство по его индексу.
    /// </summary>
    [Browsable( false )]
    public GACDevice this[int index]
    {
      get
      {
        // The indexer looks up a device by its IrDA identifier, which is the hash key, not by its
        // position. An identifier that is not in the table gives null.
        return gacDevices[index] as GACDevice;
      } // get
    } // property this

    /// <summary>
    /// Свойство возвращает кол-во устройств.
    /// </summary>
    [Browsable( false )]
    public int Count
    {
      get
      {
        return gacDevices.Count;
      } // get
    } // property Count

    /// <summary>
    /// Свойство возвращает список идентификаторов устройств.
    /// </summary>
    [Browsable( false )]
    public ICollection DeviceID
    {
      get
      {
        return gacDevices.Keys;
      } // get
    } // property DeviceID

    /// <summary>
    /// Устанавливается если компонента производит поиск устройств.
    /// </summary>
    [Browsable( false )]
    public bool IsSearch
    {
      get
      {
        return searchThread != null;
      } // get
    } // property IsSearch

    /// <summary>
    /// Позволяет осуществлять перебор всех устройств.
    /// Используется в операторе foreach.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      // Enumeration yields the device identifiers, not GACDevice objects. Use the indexer to get
      // each device.
      return gacDevices.Keys.GetEnumerator();
    }
  } // class GACProcessor

  /// <summary>
  /// Компонента для работы с асинхронным сокетом ГАЦ
  /// </summary>
  [ToolboxBitmap( typeof(GACSocket), "GACSocket.bmp" )]
  public class GACSocket:System.ComponentModel.Component
  {
    /// <summary>
    /// Событие обработчик создание или закрытия сокета.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="res">Результат.</param>
    public delegate void eConnectCompleted( object sender, bool res );

    /// <summary>
    /// Событие при ошибки.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="code">Код ошибки.</param>
    /// <param name="mes">Текст ошибки.</param>
    public delegate void eError( object sender, int code, string mes );

    /// <summary>
    /// Событие получения информации от станции ГАЦ.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="dev">Описание устройства ГАЦ.</param>
    public delegate void eInfo( object sender, GACDevice dev );

    /// <summary>
    /// Событие получения информации от станции ГАЦ.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="seg">Номер сегмента.</param>
    /// <param name="data">Данные сегмента.</param>
    public delegate void eGetSegment( object sender, int seg, byte[] data );

    /// <summary>
    /// Событие установки информации в станцию ГАЦ.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="seg">Номер сегмента.</param>
    public delegate void eSetSegment( object sender, int seg );

    /// <summary>
    /// Событие получения слова из станции ГАЦ.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="address">Адрес запрашиваемого слова.</param>
    /// <param name="word">Слово.</param>
    public delegate void eGetWord( object sender, int address, int word );

    /// <summary>
    /// Событие получения hk данных.
    /// </summary>
    /// <param name="sender">Объект генерирующий событие.</param>
    /// <param name="data">hk данные.</param>
    public delegate void eGetHKData( object sender, byte[] data );

    /// <summary>
    /// Управляемый сокет.
    /// </summary>
    private IrDASocket sock;
    private int id = -1;
    /// <summary>
    /// Тип текущей команды. 0 -пакет данных.
    /// </summary>
    protected int cmd = 0;
    /// <summary>
    /// Поток создания сокета.
    /// </summary>
    private Thread connectThread = null;
    /// <summary>
    /// Поток закрытия сокета.
    /// </summary>
    private Thread closeThread = null;
    /// <summary>
    /// Поток приема данных.
    /// </summary>
    private Thread recvThread = null;
    /// <summary>
    /// Поток передачи данных.
    /// </summary>
    private Thread sendThread = null;
    /// <summary>
    /// Данные для передачи.
    /// </summary>
    private byte[] senddata = null;
    /// <summary>
    /// Длинна ожидаемых данных для чтения.
    /// </summary>
    protected int waitbytes;
    /// <summary>
    /// Время ожидания запроса.
    /// </summary>
    private int timeout = 3000;
    /// <summary>
    /// Признак первой посылки пакета.
    /// </summary>
    protected bool first;
    private IContainer components;
    private System.Timers.Timer timer1;
    private eConnectCompleted conpars = null;
    private eConnectCompleted clopars = null;
    private eError errorpars = null;
    private eInfo infopars = null;
    private eGetSegment getpars = null;
    private eSetSegment setpars = null;
    private eSetSegment erasepars = null;
    private eConnectCompleted reloadpars = null;
    private eGetWord getwordpars = null;
    private eSetSegment sethkpars = null;
    private eGetHKData gethkpars = null;
    private eConnectCompleted channelpars = null;

    public GACSocket( IContainer container )
    {
      ///
      /// Необходимо для поддержки конструктора компонентов (windows.forms)
      ///
      container.Add( this );
      InitializeComponent();
    }

    public GACSocket()
    {
      ///
      /// Необходимо для поддержки конструктора компонентов (windows.forms)
      ///
      InitializeComponent();
    }

    /// <summary>
    /// Освободить все используемые ресурсы.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing )
      {
        if ( components != null )
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.sock = new IrDASocket( this.components );
      this.timer1 = new System.Timers.Timer();
      ( (System.ComponentModel.ISupportInitialize)( this.timer1 ) ).BeginInit();

      this.sock.ServiceName = "Dalrerio";

      this.timer1.AutoReset = false;
      this.timer1.Elapsed += new ElapsedEventHandler( this.timer1_Elapsed );
      ( (System.ComponentModel.ISupportInitialize)( this.timer1 ) ).EndInit();

    }
    #endregion

    /// <summary>
    /// Создать сокет.
    /// </summary>
    /// <param name="DeviceID">Идентификатор устройства.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int Connect( int DeviceID )
    {
      if ( IsConnected )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      id = DeviceID;
      // Запустим поток создания сокета.
      connectThread = new Thread( new ThreadStart( ConnectThread ) );
      connectThread.Name = "GACConnect";
      connectThread.Priority = ThreadPriority.AboveNormal;
      connectThread.Start();

      return 0;
    }

    /// <summary>
    /// Закрыть сокет.
    /// </summary>
    /// <returns>0 если нет ошибки.</returns>
    public int Close()
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      // Запустим поток закрытия сокета.
      closeThread = new Thread( new ThreadStart( CloseThread ) );
      closeThread.Name = "GACClose";
      closeThread.Priority = ThreadPriority.AboveNormal;
      closeThread.Start();

      return 0;
    }

    /// <summary>
    /// Запрос об станции.
    /// </summary>
    /// <returns>0 если нет ошибки</returns>
    public int GetInfo()
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 1;
      byte[] packet = new byte[7];
      packet[0] = 0x01;
      DateTime d = DateTime.Now;
      // The packet carries the local clock as one byte each: the year within its century, then
      // month, day, hour, minute and second. For example, 2024 is sent as 24.
      packet[1] = (byte)( d.Year % 100 );
      packet[2] = (byte)( d.Month );
      packet[3] = (byte)( d.Day );
      packet[4] = (byte)( d.Hour );
      packet[5] = (byte)( d.Minute );
      packet[6] = (byte)( d.Second );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Чтение сегмента памяти.
    /// </summary>
    /// <param name="seg">Номер сегмента.</param>
    /// <returns>0 если нет ошибки</returns>
    public int GetSegment( int seg )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 2;
      // Segments above 255 are 128 data bytes long and the others are 512 bytes long. Each size
      // includes a 4-byte header, which gives 132 or 516 bytes.
      if ( seg > 255 )
      {
        waitbytes = 132;
      }
      else
      {
        waitbytes = 516;
      }
      // Ожидаем первый пакет данных.
      first = true;
      byte[] packet = new byte[4];
      packet[0] = 0x02;
      packet[1] = 0x00;
      // The segment number is sent as two bytes, low byte first. Only the low 16 bits are kept, so
      // 70000 is sent as 4464.
      packet[2] = (byte)seg;
      packet[3] = (byte)( seg >> 8 );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Запись сегмента памяти.
    /// </summary>
    /// <param name="seg">Номер сегмента.</param>
    /// <param name="data">Записываемые данные.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int SetSegment( int seg, byte[] data )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }

      // From this point on, IsBusy reports true. DoData, the timer or a refused length set cmd back
      // to 0.
      cmd = 3;
      if ( seg > 255 )
      {
        waitbytes = 132;
      }
      else
      {
        waitbytes = 516;
      }
      // The data must fit after the 4-byte header: at most 512 bytes for segments up to 255 and at
      // most 128 bytes for higher ones. Shorter data is padded with zeros up to the full packet
      // length. This check comes after cmd is set, so the -3 return sets cmd back to 0.
      if ( data.Length > waitbytes - 4 )
      {
        cmd = 0;
        return -3;
      }
      byte[] packet = new byte[waitbytes];
      packet[0] = 0x03;
      packet[1] = 0x00;
      packet[2] = (byte)seg;
      packet[3] = (byte)( seg >> 8 );
      data.CopyTo( packet, 4 );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Очистка сегмента памяти.
    /// </summary>
    /// <param name="seg">Номер сегмента.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int EraseSegment( int seg )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 4;
      byte[] packet = new byte[4];
      packet[0] = 0x04;
      packet[1] = 0x00;
      packet[2] = (byte)seg;
      packet[3] = (byte)( seg >> 8 );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Команда входа в загрузчик.
    /// </summary>
    /// <returns>0 если нет ошибки.</returns>
    public int Reload()
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 5;
      byte[] packet = new byte[1];
      packet[0] = 0x05;
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Чтения слова из устройства.
    /// </summary>
    /// <param name="address">Номер слова.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int GetWord( int address )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 6;
      byte[] packet = new byte[4];
      packet[0] = 0x06;
      packet[1] = 0x00;
      packet[2] = (byte)address;
      packet[3] = (byte)( address >> 8 );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Записать hk данные в устройства.
    /// </summary>
    /// <param name="data">Записываемые данные.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int SetHKData( byte[] data )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 7;
      byte[] packet = new byte[data.Length + 2];
      packet[0] = 0x07;
      // The length goes into a single byte, so data longer than 255 bytes gets a wrapped length
      // byte while the full payload is still sent.
      packet[1] = (byte)( data.Length );
      Array.Copy( data, 0, packet, 2, data.Length );
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Записать канал.
    /// </summary>
    /// <param name="dat">Записываемые данные.</param>
    /// <returns>0 если нет ошибки.</returns>
    public int SetChannel( byte[] dat )
    {
      if ( !(IsConnected) )
      {
        return -1;
      }
      if ( IsBusy )
      {
        return -2;
      }
      cmd = 9;
      byte[] packet = new byte[17];
      packet[0] = 0x09;
      // The packet is always 16 payload bytes long. Shorter input is padded with zeros, and bytes
      // past the 16th are ignored.
      for ( int i = 1; i < 17; i++ )
      {
        if ( i - 1 < dat.Length )
        {
          packet[i] = dat[i - 1];
        }
        else
        {
          packet[i] = 0;
        }
      }
      Send( packet );
      return 0;
    }

    /// <summary>
    /// Идентификатор устройства.
    /// </summary>
    [BrowsableAttribute( false )]
    public int ID
    {
      get
      {
        return id;
      }
    }
    /// <summary>
    /// Возвращает состояние сокета.
    /// </summary>
    [BrowsableAttribute( false )]
    public bool IsConnected
    {
      get
      {
        return sock.IsRun;
      }
    }

    /// <summary>
    /// Укзазывает, что выполняется одна из команд.
    /// </summary>
    [BrowsableAttribute( false )]
    public bool IsBusy
    {
      get
      {
        // A socket counts as busy while any connect, close or send thread is running or while a
        // command is still waiting for its reply.
        return ( connectThread != null ) || ( closeThread != null ) || ( sendThread != null ) || (
          cmd != 0 );
      }
    }
    /// <summary>
    /// Время ожидания (в милисекундах) подтверждения.
    /// </summary>
    [Category( "Service" ), Description( "TimeOut in ms." )]
    public int TimeOut
    {
      get{ return timeout; }
      set{ timeout = value; }
    }

    /// <summary>
    /// Событие обработчик создание или закрытия сокета.
    /// Параметры: объект генерирующий событие, результат.<br>Delegate type: GACSocket.eConnectCompleted</br>
    /// </summary>
    [Category( "Sockets" ), Description( "Connect Completed." )]
    public event eConnectCompleted ConnectCompleted
    {
      add
      {
        conpars += value;
      }
      remove
      {
        conpars -= value;
      }
    }

    /// <summary>
    /// Событие обработчик создание или закрытия сокета.
    /// Параметры: объект генерирующий событие, результат.<br>Delegate type: GACSocket.eConnectCompleted</br>
    /// </summary>
    [Category( "Sockets" ), Description( "Closed." )]
    public event eConnectCompleted Closed
    {
      add
      {
        clopars += value;
      }
      remove
      {
        clopars -= value;
      }
    }

    /// <summary>
    /// Событие при ошибки.
    /// Параметры: объект генерирующий событие, код ошибки, текст ошибки.<br>Delegate type: GACSocket.eError</br>
    /// </summary>
    [Category( "Error" ), Description( "Error." )]
    public event eError OnError
    {
      add
      {
        errorpars += value;
      }
      remove
      {
        errorpars -= value;
      }
    }
    // Команды

    /// <summary>
    /// Событие получения информации от станции ГАЦ.
    /// Параметры: объект генерирующий событие, описание устройства.<br>Delegate type: GACSocket.eInfo</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Get Info." )]
    public event eInfo OnGetInfo
    {
      add
      {
        infopars += value;
      }
      remove
      {
        infopars -= value;
      }
    }

    /// <summary>
    /// Событие получения информации от станции ГАЦ.
    /// Параметры: объект генерирующий событие, номер сегмен, данные.<br>Delegate type: GACSocket.eGetSegment</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Get Segment Data." )]
    public event eGetSegment OnGetSegment
    {
      add
      {
        getpars += value;
      }
      remove
      {
        getpars -= value;
      }
    }

    /// <summary>
    /// Событие установки информации в станцию ГАЦ.
    /// Параметры: объект генерирующий событие, номер сегмента.<br>Delegate type: GACSocket.eSetSegment</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Set Segment Data." )]
    public event eSetSegment OnSetSegment
    {
      add
      {
        setpars += value;
      }
      remove
      {
        setpars -= value;
      }
    }
    /// <summary>
    /// Событие очистки сегмента в станции ГАЦ.
    /// Параметры: объект генерирующий событие, номер сегмента.<br>Delegate type: GACSocket.eSetSegment</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Erase Segment Data." )]
    public event eSetSegment OnEraseSegment
    {
      add
      {
        erasepars += value;
      }
      remove
      {
        erasepars -= value;
      }
    }

    /// <summary>
    /// Событие вход в загрузчик.
    /// Параметры: объект генерирующий событие, результат.<br>Delegate type: GACSocket.eConnectCompleted</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Reload station." )]
    public event eConnectCompleted OnReload
    {
      add
      {
        reloadpars += value;
      }
      remove
      {
        reloadpars -= value;
      }
    }

    /// <summary>
    /// Событие чтения слова.
    /// Параметры: объект генерирующий событие, номер слова, слово.<br>Delegate type: GACSocket.eGetWord</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Get word." )]
    public event eGetWord OnGetWord
    {
      add
      {
        getwordpars += value;
      }
      remove
      {
        getwordpars -= value;
      }
    }

    /// <summary>
    /// Событие записи hk данных.
    /// Параметры: объект генерирующий событие, номер сегмента.<br>Delegate type: GACSocket.eSetSegment</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Set HK Data." )]
    public event eSetSegment OnSetHKData
    {
      add
      {
        sethkpars += value;
      }
      remove
      {
        sethkpars -= value;
      }
    }

    /// <summary>
    /// Событие получения hk данных.
    /// Параметры: объект генерирующий событие, hk данные.<br>Delegate type: GACSocket.eGetHKData</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Get HK Data." )]
    public event eGetHKData OnGetHKData
    {
      add
      {
        gethkpars += value;
      }
      remove
      {
        gethkpars -= value;
      }
    }

    /// <summary>
    /// Событие записи канала.
    /// Параметры: объект генерирующий событие, результат.<br>Delegate type: GACSocket.eConnectCompleted</br>
    /// </summary>
    [Category( "Command Events" ), Description( "Set channel." )]
    public event eConnectCompleted OnSetChannel
    {
      add
      {
        channelpars += value;
      }
      remove
      {
        channelpars -= value;
      }
    }

    /// <summary>
    /// Метод создает IrDA сокет.
    /// </summary>
    private void ConnectThread()
    {
      bool res;
      // Присоединяемся к устройству.
      if ( sock.Connect( id ) )
      {
        // Запускаем поток получения данных
        res = true;
        // The receive thread is started before ConnectCompleted is raised, so replies to commands
        // sent from that handler are already being read.
        recvThread = new Thread( new ThreadStart( RecvThread ) );
        recvThread.Name = "GACRecv";
        recvThread.Priority = ThreadPriority.BelowNormal;
        recvThread.Start();
      }
      else
      {
        // Ошибка при создании потока
        res = false;
        // id goes back to -1 after a failed connect, the same value as before any connect.
        id = -1;
        if ( errorpars != null )
        {
          errorpars( this, 1, "Не удалось осуществить соединение." );
        }
      }
      // Завершили операцию.
      connectThread = null;
      // Генерируем событие.
      if ( conpars != null )
      {
        conpars( this, res );
      }
    }

    /// <summary>
    /// Метод обработки входящих данных.
    /// </summary>
    private void RecvThread()
    {
      try
      {
        byte[] dat;
        do
        {
          dat = sock.Recv();
          if ( dat != null )
          {
            // Передаем дальше на обработку.
            DoData( dat );
          }
        }
        while ( dat != null );
        // Закрываем сокет.
        sock.Close();
        recvThread = null;
        // Сообщаем о закрытии сокета.
        if ( clopars != null )
        {
          clopars( this, false );
        }
      }
      catch ( Exception ex )
      {
        // An abort from CloseThread counts as a requested close and is reported as success. Any
        // other exception means the link was lost and is reported as a failed close plus error 2.
        if ( ex is ThreadAbortException )
        {
          // Закрываем сокет.
          sock.Close();
          recvThread = null;
          closeThread = null;
          // Сообщим ожидающим об удачном закрытии сокета.
          if ( clopars != null )
          {
            clopars( this, true );
          }
        }
        else
        {
          // Закрываем сокет.
          sock.Close();
          recvThread = null;
          closeThread = null;
          // Сообщим ожидающим о неудачном закрытии сокета.
          if ( clopars != null )
          {
            clopars( this, false );
          }
          // Сообщим об обрыве соединения.
          if ( errorpars != null )
          {
            errorpars( this, 2, "Обрыв соединения." );
          }
        }
        return ;
      }
    }

    private void CloseThread()
    {
      // Closing has to wait for a pending connect to finish; otherwise the receive thread could be
      // started after the close.
      while ( connectThread != null )
      {
        Thread.Sleep( 1 );
      }
      id = -1;
      if ( recvThread != null )
      {
        // The receive thread is aborted first, so that its abort handler closes the socket and
        // raises Closed(true). closeThread is cleared by that handler rather than here.
        recvThread.Abort();
        sock.Close();
        if ( recvThread != null )
        {
          // Поток еще не уничтожен.
          // Ждем его завершения не более 3 сек.
          if ( false == recvThread.Join( 3000 ) )
          {
            // Вылетим
            return ;
          }
        }
        // Сокет закрыт.
      }
      else
      {
        // Штатное закрытие сокета.
        sock.Close();
        closeThread = null;
        // Генерируем событие.
        if ( clopars != null )
        {
          clopars( this, true );
        }
      }
    }

    /// <summary>
    /// Метод отправки запроса.
    /// </summary>
    private void SendThread()
    {
      // Посылаем
      if ( sock.Send( senddata ) > 0 )
      {
        // Запускаем таймер ожидания подтверждения
        timer1.Interval = TimeOut;
        timer1.Enabled = true;
      }
      else
      {
        // Ошибка передачи
        if ( errorpars != null )
        {
          errorpars( this, 3, "Ошибка передачи." );
        }
        // No reply can come: the command ends at once as on a time out.
        timer1_Elapsed( this, null );
      }

      // sendThread is cleared only after the timer is armed, so IsBusy stays true for the whole
      // send.
      sendThread = null;
    }

    /// <summary>
    /// Функция отправки запроса.
    /// </summary>
    /// <param name="data">Посылаемые данные.</param>
    protected void Send( byte[] data )
    {
      senddata = data;
      sendThread = new Thread( new ThreadStart( SendThread ) );
      sendThread.Name = "GACSend";
      sendThread.Priority = ThreadPriority.AboveNormal;
      sendThread.Start();
    }

    /// <summary>
    /// Метод обработки входящих данных.
    /// </summary>
    /// <param name="data">Принятые данные.</param>
    protected void DoData( byte[] data )
    {
      // Replies are sent to the handler for the command that is outstanding. With cmd 0,
      // unsolicited packets are handled by their first byte instead.
      switch ( cmd )
      {
        case 1:
          // Команда получения информации.
          timer1.Enabled = false;
          cmd = 0;
          // A valid info reply starts with 0x81 (the request code 0x01 with the high bit set) and
          // is at least 20 bytes long. Every other reply code follows the same pattern of request
          // code plus 0x80.
          if ( data.Length >= 20 && data[0] == 0x81 )
          {
            // Информация Ok.
            if ( infopars != null )
            {
              infopars( this, new GACDevice( data ) );
            }
          }
          else
          {
            // Ошибка обработчика.
            if ( infopars != null )
            {
              infopars( this, null );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "GetInfo:Ошибка GAC пакета." );
            }
          }
          break;

        case 2:
          // Команда чтения сегмента памяти.
          if ( first )
          {
            // Первый сегмента.
            first = false;
            if ( data[0] == 0x82 )
            {
              // Пройдена проверка GAC пакета.
              senddata = new byte[waitbytes];
              data.CopyTo( senddata, 0 );
              // After the first chunk, waitbytes counts only the bytes still missing. If the first
              // chunk already holds the whole reply, waitbytes reaches 0 here and the segment is
              // reported below in the same call.
              waitbytes -= data.Length;
              // Получать следующие данные.
            }
            else
            {
              // Ошибка
              timer1.Enabled = false;
              cmd = 0;
              // Ошибка при приеме сегмента
              if ( getpars != null )
              {
                getpars( this, -1, null );
              }
              // When nobody is subscribed to errors, this break still reaches the completion check
              // below, but waitbytes is not 0 at this point, so nothing else happens.
              if ( errorpars == null )
              {
                break;
              }
              errorpars( this, 4, "GetSegment:Ошибка GAC пакета." );
              return ;
            }
          }
          else
          {
            // Продолжение приема сегмента.
            int mid = data.Length;
            if ( mid > waitbytes )
            {
              mid = waitbytes;
            }
            // Later chunks are written right after the bytes already received: the write offset is
            // the total segment length minus the bytes still expected. With 516 bytes expected and
            // a 100-byte first chunk, waitbytes drops to 416 and the next chunk starts at offset
            // 516 - 416 = 100. A chunk longer than the remainder is cut to the remainder, so extra
            // bytes are dropped.
            Array.Copy( data, 0, senddata, senddata.Length - waitbytes, mid );
            waitbytes -= mid;
          }

          // Completion is only detected when waitbytes is exactly 0. The first-chunk path
          // subtracts without clamping, so a first chunk longer than expected makes waitbytes
          // negative, and neither completion nor further chunks apply.
          if ( waitbytes == 0 )
          {
            // Сегмент принят останавливаем таймер ответа
            timer1.Enabled = false;
            cmd = 0;
            // Чтение завершено формируем принятый сегмент.
            byte[] res = new byte[senddata.Length - 4];
            Array.Copy( senddata, 4, res, 0, res.Length );
            // Сообщаем о принятом сегменте.
            if ( getpars != null )
            {
              // The segment number is taken from the reply header, not from the request, low byte
              // first. For example, bytes 0x2C and 0x01 give 300.
              getpars( this, senddata[2] + senddata[3] * 256, res );
            }
          }
          break;

        case 3:
          // Команда установку сегмента памяти.
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 4 && data[0] == 0x83 )
          {
            // Сегмент передан.
            if ( setpars != null )
            {
              setpars( this, data[2] + data[3] * 256 );
            }
          }
          else
          {
            // Ошибка при передачи
            if ( setpars != null )
            {
              setpars( this, -1 );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "SetSegment:Ошибка GAC пакета." );
            }
          }
          break;

        case 4:
          // Команда очистки сегмента памяти.
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 4 && data[0] == 0x84 )
          {
            if ( erasepars != null )
            {
              erasepars( this, data[2] + data[3] * 256 );
            }
          }
          else
          {
            // Ошибка при передачи
            if ( erasepars != null )
            {
              erasepars( this, -1 );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "EraseSegment:Ошибка GAC пакета." );
            }
          }
          break;

        case 5:
          // Команда выхода в программу.
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 1 && data[0] == 0x85 )
          {
            if ( reloadpars != null )
            {
              reloadpars( this, true );
            }
          }
          else
          {
            if ( reloadpars != null )
            {
              reloadpars( this, false );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "EraseSegment:Ошибка GAC пакета." );
            }
          }
          break;

        case 6:
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 6 && data[0] == 0x86 )
          {
            if ( getwordpars != null )
            {
              // The address and the word are each two bytes, low byte first, so bytes 0x34 and
              // 0x12 give 0x1234.
              getwordpars( this, data[2] + data[3] * 256, data[4] + data[5] * 256 );
            }
          }
          else
          {
            if ( getwordpars != null )
            {
              getwordpars( this, -1, -1 );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "GetWord:Ошибка GAC пакета." );
            }
            return ;
          }
          break;

        case 7:
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 2 && data[0] == 0x87 )
          {
            if ( sethkpars != null )
            {
              // The second byte of the reply is passed through as the result value.
              sethkpars( this, data[1] );
            }
          }
          else
          {
            if ( sethkpars != null )
            {
              sethkpars( this, -1 );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "SetHKData:Ошибка GAC пакета." );
            }
          }
          break;

        case 9:
          timer1.Enabled = false;
          cmd = 0;
          if ( data.Length == 1 && data[0] == 0x89 )
          {
            if ( channelpars != null )
            {
              channelpars( this, true );
            }
          }
          else
          {
            if ( channelpars != null )
            {
              channelpars( this, false );
            }
            if ( errorpars != null )
            {
              errorpars( this, 4, "SetChannel:Ошибка GAC пакета." );
            }
          }
          break;

        default:
          // Команда от внешнего источника.
          switch ( data[0] )
          {
            case 0x08:
              // Пакет hk данных.
              if ( data.Length == data[1] + 2 )
              {
                // Длина правильная
                byte[] mid = new Byte[data[1]];
                Array.Copy( data, 2, mid, 0, mid.Length );

                if ( gethkpars != null )
                {
                  gethkpars( this, mid );
                }
              }
              else
              {
                if ( errorpars != null )
                {
                  errorpars( this, 5, "GetHKData:Ошибка GAC пакета." );
                }
              }
              break;
          }
          break;
      }
    }

    private void timer1_Elapsed( object sender, ElapsedEventArgs e )
    {
      // Each command's timeout sets cmd back to 0 and raises its event with a failed result.
      switch ( cmd )
      {
        case 1:
          cmd = 0;
          if ( infopars != null )
          {
            infopars( this, null );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "GetInfo: time out." );
          }
          break;

        case 2:
          // Таймаут ожидания чтения модуля.
          cmd = 0;
          if ( getpars != null )
          {
            getpars( this, -1, null );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "GetSegment: time out." );
          }
          break;

        case 3:
          // Таймаут ожидания записи модуля.
          cmd = 0;
          if ( setpars != null )
          {
            setpars( this, -1 );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "SetSegment: time out." );
          }
          break;

        case 4:
          // Таймаут ожидания очистки модуля.
          cmd = 0;
          if ( erasepars != null )
          {
            erasepars( this, -1 );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "EraseSegment: time out." );
          }
          break;

        case 5:
          // Таймаут ожидания входа в программу.
          cmd = 0;
          if ( reloadpars != null )
          {
            reloadpars( this, false );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "EraseSegment: time out." );
          }
          break;

        case 6:
          cmd = 0;
          if ( getwordpars != null )
          {
            getwordpars( this, -1, -1 );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "GetWord: time out." );
          }
          break;

        case 7:
          cmd = 0;
          if ( sethkpars != null )
          {
            sethkpars( this, -1 );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "SetHKData: time out." );
          }
          break;

        case 9:
          cmd = 0;
          if ( channelpars != null )
          {
            channelpars( this, false );
          }
          if ( errorpars != null )
          {
            errorpars( this, 5, "SetChannel: time out." );
          }
          break;

        default:
          // Остальные
          return ;
      }
    }
  } // class GACSocket
} // namespace IrDANet
