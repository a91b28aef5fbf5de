/*
 * These tests check two parts of the settings model. The first is how ChangeListener reports a
 * property change deep in the settings tree as a dotted path, with bracketed item IDs, and how it
 * reads and writes values by such paths. The second is how a SettingsItem tree counts its
 * parameters and how a SettingsParam follows its source object and keeps the value it started
 * with. Each test builds its own objects, so no state is shared between them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using TaldaDor.Common;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;
using TaldaDor.Common.ModelTracer;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Change paths of the tracer and the settings view.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void TracerReportsPathsAndSetsValuesWithoutEcho()
        {
            var root = new AgileMachineSettings
            {
                ServerSettings = new ServerMachineSettings
                {
                    Devices = new[] { new IODevice(IODeviceType.WIFI), new IODevice(IODeviceType.LTE) },
                    Touch = new TouchSettings()
                }
            };
            // The listener is built over the whole tree, so it sees a change at any depth and
            // reports it with its full path from the root.
            var listener = ChangeListener.Create(root);
            var paths = new List<string>();
            listener.ListenedPropertyChanged += (s, e) => paths.Add(e.PropertyName);

            // The device is addressed in the path by its ID, WIFI, not by its index 0 in the
            // array.
            root.ServerSettings.Devices[0].Pressed = true;
            Assert.Equal(new[] { "ServerSettings.Devices[WIFI].Pressed" }, paths);
            Assert.Equal(true, listener.GetValue("ServerSettings.Devices[WIFI].Pressed"));

            listener.SetValue("ServerSettings.Devices[LTE].Enabled", true);
            listener.SetValue("ServerSettings.Touch.Touch", TouchMode.Gloves);
            Assert.True(root.ServerSettings.Devices[1].Enabled);
            Assert.Equal(TouchMode.Gloves, root.ServerSettings.Touch.Touch);
            // Only one path has been collected, so the two SetValue calls above changed the model
            // without raising ListenedPropertyChanged.
            Assert.Single(paths);

            // A replaced child is watched in place of the old one.
            var oldTouch = root.ServerSettings.Touch;
            // Assigning a new child is reported under its own path, ServerSettings.Touch, before
            // anything inside it changes.
            root.ServerSettings.Touch = new TouchSettings();
            // The old child is no longer watched, so this change adds no path; the change on the
            // next line is the one reported.
            oldTouch.Touch = TouchMode.Pen;
            root.ServerSettings.Touch.Touch = TouchMode.Pen;
            Assert.Equal(new[] { "ServerSettings.Devices[WIFI].Pressed", "ServerSettings.Touch", "ServerSettings.Touch.Touch" }, paths);

            // An item that does not notify changes has no listener, and is passed over by ID.
            var mixed = ChangeListener.Create(new IIdentifyable[] { new Plain(), new IODevice(IODeviceType.WIFI) });
            // The bracketed ID passes over the Plain entry and finds the IODevice, even though
            // Plain comes first in the array.
            mixed.SetValue("[WIFI].Pressed", true);
            Assert.Equal(true, mixed.GetValue("[WIFI].Pressed"));
            mixed.SetValue("[Plain].Pressed", true);
            // Plain has no Pressed property and does not notify changes, so the set is ignored and
            // the read gives null instead of throwing.
            Assert.Null(mixed.GetValue("[Plain].Pressed"));
        }

        private class Plain : IIdentifyable
        {
            public string ID => "Plain";
        }

        [Fact]
        public void SettingsViewCountsParametersAndFollowsItsSource()
        {
            var item = new SettingsItem("Root",
                new[] { new SettingsItem("A", null, new SettingsParam[3]), new SettingsItem("B", new[] { new SettingsItem("C", null, new SettingsParam[1]) }, new SettingsParam[0]) },
                new SettingsParam[2]);
            // The count adds up the lengths of the parameter arrays at every level: Root 2, A 3, B
            // 0, C 1, so 6. The arrays are full of nulls, so only their lengths matter.
            Assert.Equal(6, item.ParamCount());

            var touch = new TouchSettings { Touch = TouchMode.Hand };
            var param = new SettingsParam("Touch", "Hand", ParameterType.Text, PermissionLevel.User);
            touch.PropertyChanged += param.Settings_PropertyChanged;
            // Changing a property other than Touch leaves the parameter unchanged.
            touch.Model = "other property";
            Assert.Equal("Hand", param.Value);
            Assert.False(param.IsChanged);
            touch.Touch = TouchMode.Pen;
            Assert.Equal("Pen", param.Value);
            Assert.True(param.IsChanged);
            touch.Touch = TouchMode.Hand;
            // Setting the value back to Hand makes IsChanged false again, so IsChanged compares
            // the value with the Hand baseline given to the constructor, not with the previous
            // value.
            Assert.False(param.IsChanged);

            // The parameter travels as a data contract and keeps its baseline.
            var serializer = new DataContractSerializer(typeof(SettingsParam));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, param);
            stream.Position = 0;
            var copy = (SettingsParam)serializer.ReadObject(stream);
            Assert.Equal("Hand", copy.Value);
            Assert.False(copy.IsChanged);
        }
    }
}
