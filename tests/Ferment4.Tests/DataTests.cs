/*
 * Tests the data layer on a new temporary database after InitDatabase: the defaults of a first
 * start, and adding, editing, deleting and querying ports, tanks, settings and timings. Settings
 * are stored as strings, so the tests compare text such as "1000" and "True". Each test starts
 * from the same fresh defaults, with four ports and two tanks.
 */
using System.Collections.Generic;
using System.Linq;
using Ferment4Data;
using Ferment4Data.Models;
using Xunit;

namespace Ferment4.Tests
{
    public class DataTests : TempDatabase
    {
        public DataTests()
        {
            DataManager.InitDatabase();
        }

        [Fact]
        public void FirstStartFillsTheDatabaseAndASecondStartKeepsIt()
        {
            // Default settings: 1000 kg water, 10 minutes mixing, transport on, stirring 2 minutes
            // with a 120 gap, and an empty registration.
            var config = ConfigData.GetAll();
            Assert.Equal("1000", config[ConfigData.AUTO_WATER]);
            Assert.Equal("10", config[ConfigData.AUTO_MIX]);
            Assert.Equal("True", config[ConfigData.AUTO_TRANSPORT]);
            Assert.Equal("2", config[ConfigData.STIR_AUTO_MINUTE]);
            Assert.Equal("120", config[ConfigData.STIR_AUTO_GAP]);
            Assert.Equal("", config[ConfigData.REGISTER_KEY]);
            Assert.Equal("", config[ConfigData.REGISTER_INFO]);
            // Four ports numbered 1 to 4, two of them scales.
            Assert.Equal(new[] { 1, 2, 3, 4 }, ComData.GetList().Select(c => c.No));
            Assert.Equal(2, ComData.GetList(ComData.KIND_SCALE).Count);

            var tanks = FermentData.GetList();
            Assert.Equal(new[] { 1, 2 }, tanks.Select(t => t.No));
            // The second tank stirs on channel 9 and heats on channel 15.
            Assert.Equal(9, tanks[1].SwitchDict[FermentData.CODE_STIR]);
            Assert.Equal(15, tanks[1].SwitchDict[FermentData.CODE_HOT]);
            Assert.Equal(FermentData.OPTION_STOP, tanks[0].WaterOptList[1].Option);
            Assert.Equal(6, tanks[0].RefluxOptList.Count);
            Assert.Equal(FermentData.CODE_TRANSPORT, tanks[0].TransportOptList[1].Code);

            // A second InitDatabase keeps the edited value 800 and adds no ports or tanks.
            ConfigData.UpdateValue(ConfigData.AUTO_WATER, 800);
            DataManager.InitDatabase();
            Assert.Equal("800", ConfigData.GetOne(ConfigData.AUTO_WATER));
            Assert.Equal(4, ComData.GetList().Count);
            Assert.Equal(2, FermentData.GetList().Count);
        }

        [Fact]
        public void PortsAreAddedEditedAndDeletedUnlessTakenOrUsed()
        {
            var port = new ComModel() { No = 5, Kind = ComData.KIND_SCALE, Com = "COM5" };
            // IsNoExist is true when a port other than the given id already has the number;
            // passing the port's own id leaves its own number out.
            Assert.False(ComData.IsNoExist(0, 5));
            ComData.ToAdd(port);
            Assert.True(port.Id > 0);
            Assert.True(ComData.IsNoExist(0, 5));
            Assert.False(ComData.IsNoExist(port.Id, 5));

            port.Com = "COM6";
            ComData.ToEdit(port);
            Assert.Equal("COM6", ComData.GetList(ComData.KIND_SCALE).Last().Com);

            // The only collector port is used by a tank and cannot be deleted; the new scale port
            // can.
            var used = ComData.GetList(ComData.KIND_COLLECTOR).Single();
            Assert.False(ComData.CanDel(used.Id));
            Assert.True(ComData.CanDel(port.Id));
            ComData.ToDelete(port.Id);
            Assert.Equal(4, ComData.GetList().Count);
        }

        [Fact]
        public void TanksKeepTheirSwitchNumbersAndStepLists()
        {
            // MakeOne gives a tank with the default switch map and step lists; number 3 is still
            // free.
            var tank = FermentData.MakeOne();
            tank.No = 3;
            tank.SwitchDict[FermentData.CODE_WATER] = 21;
            tank.RefluxOptList[1].Delay = 3.5;
            FermentData.ToAdd(tank);
            Assert.True(FermentData.IsNoExist(0, 3));

            var stored = FermentData.GetOne(tank.Id);
            Assert.Equal(21, stored.SwitchDict[FermentData.CODE_WATER]);
            Assert.Equal(3.5, stored.RefluxOptList[1].Delay);

            stored.Volume = 1500;
            stored.TransportOptList[0].Delay = 2;
            FermentData.ToEdit(stored);
            stored = FermentData.GetOne(tank.Id);
            Assert.Equal(1500, stored.Volume);
            Assert.Equal(2, stored.TransportOptList[0].Delay);

            FermentData.ToDelete(tank.Id);
            Assert.Equal(2, FermentData.GetList().Count);
        }

        [Fact]
        public void SettingsAreReadByKeysAndUpdated()
        {
            // Values are stored as text: 15 becomes "15" and false becomes "False".
            ConfigData.UpdateValue(new Dictionary<string, object>() { { ConfigData.AUTO_MIX, 15 }, { ConfigData.AUTO_TRANSPORT, false } });
            var dict = ConfigData.GetByKeys(new List<string>() { ConfigData.AUTO_MIX, ConfigData.AUTO_TRANSPORT });
            Assert.Equal(2, dict.Count);
            Assert.Equal("15", dict[ConfigData.AUTO_MIX]);
            Assert.Equal("False", dict[ConfigData.AUTO_TRANSPORT]);
        }

        [Fact]
        public void TimingsAreKeptInTimeOrder()
        {
            // ToAdd returns the new id; GetList(1) returns only tank 1's timings, sorted by
            // StartTime, so the one for tank 2 is left out.
            int late = TimingData.ToAdd(new TimingModel() { FermentId = 1, StartTime = 600, Auto = "{}" });
            TimingData.ToAdd(new TimingModel() { FermentId = 1, StartTime = 300 });
            TimingData.ToAdd(new TimingModel() { FermentId = 2, StartTime = 100 });
            Assert.Equal(new[] { 300, 600 }, TimingData.GetList(1).Select(t => t.StartTime));

            // Moving the 600 timing to 200 puts it first.
            TimingData.ToEdit(new TimingModel() { Id = late, FermentId = 1, StartTime = 200 });
            Assert.Equal(new[] { 200, 300 }, TimingData.GetList(1).Select(t => t.StartTime));

            TimingData.ToDelete(late);
            Assert.Equal(300, TimingData.GetList(1).Single().StartTime);
        }
    }
}
