/*
 * Exposes shared Bluetooth device state: an observable device list, Modbus RTU devices keyed by
 * Guid, reading-point collections keyed by string, a SQLite data store, a TCP socket factory and a
 * settable diagnosis probe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Sqlite;
using MvvmCross;
using MvvmCross.Base;
using torsaTix.Tcp;
using ReactiveUI.Legacy;

namespace torsaTix.Core.Services
{
    public interface IBleDeviceService
    {
        ReactiveList<ItemViewModel> BleDevices { get; }
        Dictionary<Guid, ModbusRtuDevice> BleModbuses { get; }
        Dictionary<string, ObservableCollection<ReadingPoint>> ProbeReadings { get; }
        SqliteData SqliteData { get; }
        TcpSocket GetTcpSocket(string ip, int port);
        Probe DiagnosisProbe { get; set; }
    }
}
