/*
 * Keeps the app's user preferences in one shared instance that raises PropertyChanged, so bound UI
 * updates when a value changes, and stores them in the application's isolated storage settings.
 * Reload reads each key, falling back to a default when it is missing, and Save writes every key
 * back and flushes storage. Brushes are stored as text holding two colors and rebuilt as two-stop
 * linear gradients. Until Reload runs, the brushes are null, the delay is zero and the flags are
 * false.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace ArtHistoryFlashcards
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the type initializes; no values are loaded at this point.
        /// </summary>
        private static Settings _instance = new Settings();
        private Brush _cardFrontBackground, _cardBackBackground;
        private int _advanceDelay;
        private bool _playMode;
        private bool _autoPrompt;
        private bool _checkLinkedImages;

        public static Settings Instance { get { return _instance; } }

        /// <summary>
        /// Brush settings are stored as strings, so for a Brush default the stored text is read and
        /// rebuilt through ToBrush. Other types are read directly. A missing key returns
        /// defaultValue. The type test looks at the default's runtime value, so a null default
        /// skips the Brush path.
        /// </summary>
        private static T GetSetting<T>(string key, T defaultValue)
        {
            object result = defaultValue;
            T currentResult = defaultValue;

            if (currentResult is Brush)
            {
                string colorString;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out colorString))
                    result = ToBrush(colorString);
                else
                    result = defaultValue;
            }
            else
            {
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out currentResult))
                    result = currentResult;
            }

            return (T)result;
        }

        public Brush CardFrontBackground
        {
            get { return _cardFrontBackground; }
            set
            {
                // Brushes compare by reference. Reload and Reset always build new brush objects,
                // so this notifies every time they run, even when the colors are unchanged.
                if (_cardFrontBackground != value)
                {
                    _cardFrontBackground = value;
                    Changed("CardFrontBackground");
                }
            }
        }

        public Brush CardBackBackground
        {
            get { return _cardBackBackground; }
            set
            {
                if (_cardBackBackground != value)
                {
                    _cardBackBackground = value;
                    Changed("CardBackBackground");
                }
            }
        }

        public int AdvanceDelay
        {
            get { return _advanceDelay; }
            set
            {
                if (_advanceDelay != value)
                {
                    _advanceDelay = value;
                    Changed("AdvanceDelay");
                }
            }
        }

        public bool PlayMode
        {
            get { return _playMode; }
            set
            {
                if (_playMode != value)
                {
                    _playMode = value;
                    Changed("PlayMode");
                }
            }
        }

        public bool AutoPrompt
        {
            get { return _autoPrompt; }
            set
            {
                if (_autoPrompt != value)
                {
                    _autoPrompt = value;
                    Changed("AutoPrompt");
                }
            }
        }

        public bool CheckLinkedImages
        {
            get { return _checkLinkedImages; }
            set
            {
                if (_checkLinkedImages != value)
                {
                    _checkLinkedImages = value;
                    Changed("CheckLinkedImages");
                }
            }
        }

        /// <summary>
        /// Restores only the two card backgrounds. The other settings are untouched, and nothing is
        /// persisted until Save is called.
        /// </summary>
        public void Reset()
        {
            CardFrontBackground = CreateGradient(Colors.White, Color.FromArgb(255, 208, 208, 208));
            CardBackBackground = CreateGradient(Colors.White, Color.FromArgb(255, 208, 208, 208));
        }

        public void Reload()
        {
            CardFrontBackground = GetSetting<Brush>("CardFrontBackground", CreateGradient(Colors.White, Color.FromArgb(255, 208, 208, 208)));
            CardBackBackground = GetSetting<Brush>("CardBackBackground", CreateGradient(Colors.White, Color.FromArgb(255, 208, 208, 208)));
            // Defaults apply only when a key is absent: an 11 delay, play mode on, auto prompt off
            // and linked-image checks on.
            AdvanceDelay = GetSetting<int>("AdvanceDelay", 11);
            PlayMode = GetSetting<bool>("PlayMode", true);
            AutoPrompt = GetSetting<bool>("AutoPrompt", false);
            CheckLinkedImages = GetSetting<bool>("CheckLinkedImages", true);
        }
        
        public void Save()
        {
            // Any exception ends the method silently. Keys assigned before the failure stay in the
            // in-memory dictionary, but ApplicationSettings.Save is not reached.
            try
            {
                IsolatedStorageSettings.ApplicationSettings["CardFrontBackground"] = ToString(CardFrontBackground);
                IsolatedStorageSettings.ApplicationSettings["CardBackBackground"] = ToString(CardBackBackground);
                IsolatedStorageSettings.ApplicationSettings["AdvanceDelay"] = AdvanceDelay;
                IsolatedStorageSettings.ApplicationSettings["PlayMode"] = PlayMode;
                IsolatedStorageSettings.ApplicationSettings["AutoPrompt"] = AutoPrompt;
                IsolatedStorageSettings.ApplicationSettings["CheckLinkedImages"] = CheckLinkedImages;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch
            {
                // Suppress errors, can't report to user.
            }
        }

        /// <summary>
        /// Expects a LinearGradientBrush with at least two stops; anything else throws.
        /// Color.ToString gives "#AARRGGBB", so the result has the 9-character form that ToColor
        /// parses.
        /// </summary>
        private static string ToString(Brush b)
        {
            LinearGradientBrush lgb = (LinearGradientBrush)b;
            return string.Format("{0},{1}", lgb.GradientStops[0].Color.ToString(), lgb.GradientStops[1].Color.ToString());
        }

        private static Brush ToBrush(string s)
        {
            // Expects at least two comma-separated parts. Extra parts are ignored, and fewer than
            // two throws.
            string[] st = s.Split(',');
            return CreateGradient(ToColor(st[0]), ToColor(st[1]));
        }

        /// <summary>
        /// Stop offsets 0 and 1 span the brush's default start and end points.
        /// </summary>
        private static LinearGradientBrush CreateGradient(Color c1, Color c2)
        {
            LinearGradientBrush linearGradient = new LinearGradientBrush();
            linearGradient.GradientStops.Add(new GradientStop { Color = c1 });
            linearGradient.GradientStops.Add(new GradientStop { Color = c2, Offset = 1d });
            return linearGradient;
        }

        /// <summary>
        /// The first character, normally '#', is skipped and the rest is read as hex pairs. For
        /// example, "#80FF0000" has nine characters, giving a=128, r=255, g=0, b=0. A 7-character
        /// "#RRGGBB" is treated as fully opaque. Any other length yields transparent black.
        /// </summary>
        public static Color ToColor(string s)
        {
            byte a, r, g, b;
            if (s.Length == 9)
            {
                a = Convert.ToByte(s.Substring(1, 2), 16);
                r = Convert.ToByte(s.Substring(3, 2), 16);
                g = Convert.ToByte(s.Substring(5, 2), 16);
                b = Convert.ToByte(s.Substring(7, 2), 16);
            }
            else if (s.Length == 7)
            {
                a = 255;
                r = Convert.ToByte(s.Substring(1, 2), 16);
                g = Convert.ToByte(s.Substring(3, 2), 16);
                b = Convert.ToByte(s.Substring(5, 2), 16);
            }
            else
            {
                a = r = g = b = 0;
            }
            return Color.FromArgb(a, r, g, b);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when there are no subscribers.
        /// </summary>
        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
