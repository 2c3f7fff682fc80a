using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Device;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Each test boots the app on the device, on an empty data folder, and drives it with the device's commands.</summary>
    public abstract class OnThePhone : FreshBackend
    {
        protected readonly Handset Device = new Handset();
        protected string Screen;

        protected OnThePhone()
        {
            Screen = Device.Boot();
        }

        public override void Dispose()
        {
            Device.Quit();
            base.Dispose();
        }

        /// <summary>Runs the commands in turn; returns the last screen, and every screen on the way in All.</summary>
        protected string Do(params string[] commands)
        {
            All = string.Empty;
            foreach (var command in commands)
            {
                Screen = Device.Command(command);
                All += Screen + "\n";
                Assert.False(Screen.Contains("error:") || Screen.Contains("crash:"), "> " + command + "\n" + Screen);
            }
            return Screen;
        }

        protected string All;

        /// <summary>A small PNG picture file, as a phone's camera or gallery would hand over.</summary>
        protected string PictureFile(int width = 4, int height = 3)
        {
            var path = Path.Combine(DataFolder, "picture" + width + "x" + height + ".png");
            Directory.CreateDirectory(DataFolder);
            File.WriteAllBytes(path, Png(width, height));
            return path;
        }

        /// <summary>An uploaded picture of that size, as the member's picture would be stored.</summary>
        protected static Kinvey.Core.KinveyFileReference Uploaded(int width, int height)
        {
            return new Kinvey.Core.KinveyFileReference { Id = Kinvey.Core.KinveyFactory.GetFileService().Upload("png", Kinvey.Core.KinveyFileAccess.PUBLIC, Png(width, height)).Result };
        }

        static byte[] Png(int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < height; y++)
                    z.Write(new byte[1 + width * 3], 0, 1 + width * 3);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            png.Write(BigEndian(data.Length), 0, 4);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(body, 0, body.Length);
            png.Write(BigEndian((int)Crc32(body)), 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>The member creates an event from the Events page: name, a start and end on a day ahead, a venue found by name.</summary>
        protected string CreateEvent(string name, string venue = "dolores", string day = "2030-06-10")
        {
            return Do("tap left_drawer 1", "menu event_create_action",
                "type event_name " + name, "type event_description Bring snacks", "tap continue_button",
                "tap StartLayout", "date EventStartDate " + day, "time EventStartTime 12:00", "tap SaveDateTimeButton",
                "tap EndLayout", "date EventStartDate " + day, "time EventStartTime 14:00", "tap SaveDateTimeButton",
                "tap ContinueButton", "type new_event_where_search " + venue, "done new_event_where_search",
                "dialog positive", "tap new_event_where_next_button");
        }

        /// <summary>The stored event of that title, read as the app's backend has it.</summary>
        protected static Core.Event Stored(string title)
        {
            return Core.Event.All().Result.Single(e => e.Title == title);
        }

        /// <summary>The app's string of that name.</summary>
        protected static string Text(string name)
        {
            return Android.App.Application.Context.Resources.GetString(
                (int)typeof(Caldalor.Droid.Resource.String).GetField(name).GetValue(null));
        }

        /// <summary>A new member goes through every registration step on the device.</summary>
        protected string Register(string email, string name = "Alice")
        {
            return Do("location 37.78 -122.42",
                "tap RegisterBtn", "dialog positive", "dialog positive",
                "type email " + email, "type password secret", "type password_conf secret", "tap continue_button",
                "type register_name_name " + name, "date register_name_birthday 1995-05-20", "tap register_name_next_button",
                "type location_input 94102", "tap validate_btn",
                "tap layoutIdentity", "dialog item 1", "dialog positive",
                "tap layoutRelationship", "dialog item 0", "dialog positive",
                "tap containerLayout 1", "tap btnNext",
                "tap register_photo_choose", "result " + PictureFile(), "tap save");
        }
    }
}
