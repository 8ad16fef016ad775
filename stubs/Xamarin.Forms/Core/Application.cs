// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application (main page, modal stack, lifecycle, Properties kept in CALROMEX_DATA). Not the real package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Essentials")]

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application _current;
        static readonly object _saveLock = new object();

        readonly List<Page> _modalPages = new List<Page>();
        Page _mainPage;
        ResourceDictionary _resources;
        ConcurrentDictionary<string, object> _properties;
        bool _started;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get => _current; set => _current = value; }

        public Page MainPage
        {
            get { return _mainPage; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (_mainPage == value)
                    return;
                OnPropertyChanging();
                var old = _mainPage;
                if (_started)
                {
                    if (_modalPages.Count > 0)
                        _modalPages[_modalPages.Count - 1].SendDisappearing();
                    else
                        old?.SendDisappearing();
                }
                foreach (var modal in _modalPages)
                    RemoveLogicalChild(modal);
                _modalPages.Clear();
                RemoveLogicalChild(old);
                _mainPage = value;
                AddLogicalChild(value);
                if (_started)
                    value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set
            {
                if (_resources == value)
                    return;
                OnPropertyChanging();
                _resources = value;
                OnPropertyChanged();
            }
        }

        public IDictionary<string, object> Properties => _properties ?? (_properties = LoadProperties());

        internal IReadOnlyList<Page> ModalPages
        {
            get
            {
                lock (_modalPages)
                    return _modalPages.ToArray();
            }
        }

        internal Task PushModal(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            Page previous;
            lock (_modalPages)
                previous = _modalPages.Count > 0 ? _modalPages[_modalPages.Count - 1] : _mainPage;
            if (_started)
                previous?.SendDisappearing();
            lock (_modalPages)
                _modalPages.Add(page);
            AddLogicalChild(page);
            if (_started)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            Page page, next;
            lock (_modalPages)
            {
                if (_modalPages.Count == 0)
                    throw new InvalidOperationException("PopModal must not be called if no modals are pushed");
                page = _modalPages[_modalPages.Count - 1];
                _modalPages.RemoveAt(_modalPages.Count - 1);
                next = _modalPages.Count > 0 ? _modalPages[_modalPages.Count - 1] : _mainPage;
            }
            if (_started)
                page.SendDisappearing();
            RemoveLogicalChild(page);
            if (_started)
                next?.SendAppearing();
            return Task.FromResult(page);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart()
        {
            OnStart();
            _started = true;
            var modals = ModalPages;
            if (modals.Count > 0)
                modals[modals.Count - 1].SendAppearing();
            else
                _mainPage?.SendAppearing();
        }

        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume()
        {
            OnResume();
        }

        public void Quit()
        {
            MainLoop.RaiseQuit();
        }

        internal static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CALROMEX_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".calromex");
                return dir;
            }
        }

        static string PropertiesFile => Path.Combine(DataDirectory, "PropertyStore.forms");

        public Task SavePropertiesAsync()
        {
            var snapshot = new List<KeyValuePair<string, object>>(Properties);
            lock (_saveLock)
            {
                try
                {
                    Directory.CreateDirectory(DataDirectory);
                    var temp = PropertiesFile + ".tmp";
                    using (var stream = File.Create(temp))
                    using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                    {
                        writer.WriteStartObject();
                        foreach (var pair in snapshot)
                        {
                            if (!TryEncode(pair.Value, out var type, out var text))
                            {
                                Console.Error.WriteLine($"Application.Properties: the value of '{pair.Key}' ({pair.Value.GetType()}) can not be saved.");
                                continue;
                            }
                            writer.WriteStartObject(pair.Key);
                            writer.WriteString("type", type);
                            writer.WriteString("value", text);
                            writer.WriteEndObject();
                        }
                        writer.WriteEndObject();
                    }
                    File.Move(temp, PropertiesFile, true);
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine("Could not serialize properties: " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    Console.Error.WriteLine("Could not serialize properties: " + e.Message);
                }
            }
            return Task.CompletedTask;
        }

        static ConcurrentDictionary<string, object> LoadProperties()
        {
            var result = new ConcurrentDictionary<string, object>();
            try
            {
                if (!File.Exists(PropertiesFile))
                    return result;
                using (var doc = JsonDocument.Parse(File.ReadAllText(PropertiesFile)))
                {
                    foreach (var property in doc.RootElement.EnumerateObject())
                    {
                        var type = property.Value.GetProperty("type").GetString();
                        var text = property.Value.TryGetProperty("value", out var v) ? v.GetString() : null;
                        if (TryDecode(type, text, out var value))
                            result[property.Name] = value;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("Could not deserialize properties: " + e.Message);
            }
            return result;
        }

        static bool TryEncode(object value, out string type, out string text)
        {
            var inv = CultureInfo.InvariantCulture;
            type = null;
            text = null;
            switch (value)
            {
                case null:
                    type = "null";
                    return true;
                case Enum e:
                    value = Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), inv);
                    break;
            }
            switch (value)
            {
                case string s:
                    type = "String";
                    text = s;
                    return true;
                case DateTime d:
                    type = "DateTime";
                    text = d.ToString("o", inv);
                    return true;
                case DateTimeOffset o:
                    type = "DateTimeOffset";
                    text = o.ToString("o", inv);
                    return true;
                case Guid g:
                    type = "Guid";
                    text = g.ToString("D");
                    return true;
                case TimeSpan t:
                    type = "TimeSpan";
                    text = t.ToString("c", inv);
                    return true;
                case double d:
                    type = "Double";
                    text = d.ToString("R", inv);
                    return true;
                case float f:
                    type = "Single";
                    text = f.ToString("R", inv);
                    return true;
                case IConvertible c when value.GetType().IsPrimitive || value is decimal:
                    type = c.GetTypeCode().ToString();
                    text = c.ToString(inv);
                    return true;
            }
            return false;
        }

        static bool TryDecode(string type, string text, out object value)
        {
            var inv = CultureInfo.InvariantCulture;
            value = null;
            switch (type)
            {
                case "null":
                    return true;
                case "String":
                    value = text;
                    return true;
                case "DateTime":
                    value = DateTime.Parse(text, inv, DateTimeStyles.RoundtripKind);
                    return true;
                case "DateTimeOffset":
                    value = DateTimeOffset.Parse(text, inv, DateTimeStyles.RoundtripKind);
                    return true;
                case "Guid":
                    value = Guid.Parse(text);
                    return true;
                case "TimeSpan":
                    value = TimeSpan.ParseExact(text, "c", inv);
                    return true;
            }
            if (Enum.TryParse<TypeCode>(type, out var code) && code > TypeCode.DBNull)
            {
                try
                {
                    value = Convert.ChangeType(text, code, inv);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                }
            }
            return false;
        }
    }
}
