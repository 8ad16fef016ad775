namespace CalroMex.Scripting
{
    /// <summary>
    /// A named sound, its audio file name and its length in seconds.
    /// </summary>
    public class LocalSound
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Seconds, so Beep's 0.501 is about 501 ms.
        /// </summary>
        public double DurationSeconds { get; set; }

        public override bool Equals(object obj)
        {
            LocalSound other = obj as LocalSound;
            if (other == null)
            {
                return false;
            }
            else
            {
                // DurationSeconds is ignored, so two sounds with the same Name and FileName are
                // equal even if their durations differ.
                return Name == other.Name && FileName == other.FileName;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal sounds hash alike.
            // HashCode.Combine accepts null, so sounds without a FileName still hash.
            return System.HashCode.Combine(Name, FileName);
        }

        /// <summary>
        /// Has no FileName (it stays null) and zero duration.
        /// </summary>
        public static LocalSound None = new LocalSound() { Name = "None", DurationSeconds = 0 };

        public static LocalSound Beep = new LocalSound() { Name = "Beep", FileName = "beep.wav", DurationSeconds = 0.501 };
        public static LocalSound Beep2 = new LocalSound() { Name = "Beep 2", FileName = "beep2.wav", DurationSeconds = 0.301 };
        public static LocalSound Buzzer = new LocalSound() { Name = "Buzzer", FileName = "buzzer.wav", DurationSeconds = 0.98 };
        public static LocalSound Threat = new LocalSound() { Name = "Threat", FileName = "threat.wav", DurationSeconds = 0.37 };
        public static LocalSound Contact = new LocalSound() { Name = "Contact", FileName = "contact.wav", DurationSeconds = 0.526 };
        public static LocalSound EvilClowns = new LocalSound() { Name = "Evil Clowns", FileName = "evil-clowns.wav", DurationSeconds = 1.000 };
        public static LocalSound Fire = new LocalSound() { Name = "Fire", FileName = "fire.wav", DurationSeconds = 0.700 };
        public static LocalSound Go = new LocalSound() { Name = "Go", FileName = "go.wav", DurationSeconds = 0.415 };
        /// <summary>
        /// The file name carries a "-male" suffix that the Name does not.
        /// </summary>
        public static LocalSound Shoot = new LocalSound() { Name = "Shoot", FileName = "shoot-male.wav", DurationSeconds = 0.486 };
        public static LocalSound Target = new LocalSound() { Name = "Target", FileName = "target.wav", DurationSeconds = 0.464 };

        public static LocalSound StandBy = new LocalSound() { Name = "Standby", FileName = "standby.wav", DurationSeconds = 1.085 };
        public static LocalSound Ready = new LocalSound() { Name = "Ready", FileName = "ready.wav", DurationSeconds = 0.597 };
        /// <summary>
        /// Multi-phrase prompts are a single file each; the duration covers the whole clip, for
        /// example 2.021 s here.
        /// </summary>
        public static LocalSound ShooterReadyStandby = new LocalSound() { Name = "Shooter Ready, Standby", FileName = "shooter-ready-standby.wav", DurationSeconds = 2.021 };
        public static LocalSound IsShooterReadyStandby = new LocalSound() { Name = "Is The Shooter Ready, Standby", FileName = "is-the-shooter-ready-standby-male.wav", DurationSeconds = 2.711 };
        public static LocalSound LoadAndMakeReadyStandby = new LocalSound() { Name = "Load and Make Ready, Standby", FileName = "load-and-make-ready-standby-male.wav", DurationSeconds = 3.479 };
        public static LocalSound LoadAndMakeReadyShooterReadyStandby = new LocalSound() { Name = "Load and Make Ready, Is The Shooter Ready, Standby", FileName = "load-and-make-ready-is-the-shooter-ready-standby-male.wav", DurationSeconds = 4.951 };
        public static LocalSound MakeReadyAreYouReadyStandby = new LocalSound() { Name = "Make Ready, Are you ready, Standby", FileName = "make-ready-are-you-ready-standby.wav", DurationSeconds = 4.603 };
        public static LocalSound AreYouReadyStandby = new LocalSound() { Name = "Are you ready, Standby", FileName = "are-you-ready-standby.wav", DurationSeconds = 2.696 };

        /// <summary>
        /// Like None, this has no FileName and zero duration.
        /// </summary>
        public static LocalSound CallTarget = new LocalSound() { Name = "CallTarget", DurationSeconds = 0 };

        /// <summary>
        /// In the entries from here on, each file name starts with a category (alphabet, color,
        /// location, body, shape, number) and ends in "-male", except Point.
        /// </summary>
        public static LocalSound Alpha = new LocalSound() { Name = "Alpha", FileName = "alphabet-alpha-male.wav", DurationSeconds = 0.430 };
        public static LocalSound Amber = new LocalSound() { Name = "Amber", FileName = "color-amber-male.wav", DurationSeconds = 0.434 };
        public static LocalSound Black = new LocalSound() { Name = "Black", FileName = "color-black-male.wav", DurationSeconds = 0.440 };
        public static LocalSound Blue = new LocalSound() { Name = "Blue", FileName = "color-blue-male.wav", DurationSeconds = 0.389 };
        public static LocalSound Bottom = new LocalSound() { Name = "Bottom", FileName = "location-bottom-male.wav", DurationSeconds = 0.500 };
        public static LocalSound Bravo = new LocalSound() { Name = "Bravo", FileName = "alphabet-bravo-male.wav", DurationSeconds = 0.520 };
        public static LocalSound Brown = new LocalSound() { Name = "Brown", FileName = "color-brown-male.wav", DurationSeconds = 0.437 };
        public static LocalSound Center = new LocalSound() { Name = "Center", FileName = "location-center-male.wav", DurationSeconds = 0.520 };
        public static LocalSound Charlie = new LocalSound() { Name = "Charlie", FileName = "alphabet-charlie-male.wav", DurationSeconds = 0.495 };
        public static LocalSound Chest = new LocalSound() { Name = "Chest", FileName = "body-chest-male.wav", DurationSeconds = 0.474 };
        public static LocalSound Circle = new LocalSound() { Name = "Circle", FileName = "shape-circle-male.wav", DurationSeconds = 0.546 };
        public static LocalSound Clover = new LocalSound() { Name = "Clover", FileName = "shape-clover-male.wav", DurationSeconds = 0.535 };
        public static LocalSound Club = new LocalSound() { Name = "Club", FileName = "shape-club-male.wav", DurationSeconds = 0.434 };
        public static LocalSound Crescent = new LocalSound() { Name = "Crescent", FileName = "shape-crescent-male.wav", DurationSeconds = 0.526 };
        public static LocalSound Cross = new LocalSound() { Name = "Cross", FileName = "shape-cross-male.wav", DurationSeconds = 0.595 };
        public static LocalSound Delta = new LocalSound() { Name = "Delta", FileName = "alphabet-delta-male.wav", DurationSeconds = 0.473 };
        public static LocalSound Diamond = new LocalSound() { Name = "Diamond", FileName = "shape-diamond-male.wav", DurationSeconds = 0.494 };
        public static LocalSound East = new LocalSound() { Name = "East", FileName = "location-east-male.wav", DurationSeconds = 0.500 };
        public static LocalSound Echo = new LocalSound() { Name = "Echo", FileName = "alphabet-echo-male.wav", DurationSeconds = 0.437 };
        public static LocalSound Eight = new LocalSound() { Name = "Eight", FileName = "number-8-male.wav", DurationSeconds = 0.350 };
        public static LocalSound Eighteen = new LocalSound() { Name = "Eighteen", FileName = "number-18-male.wav", DurationSeconds = 0.583 };
        public static LocalSound Eleven = new LocalSound() { Name = "Eleven", FileName = "number-11-male.wav", DurationSeconds = 0.568 };
        public static LocalSound Fifteen = new LocalSound() { Name = "Fifteen", FileName = "number-15-male.wav", DurationSeconds = 0.593 };
        public static LocalSound Five = new LocalSound() { Name = "Five", FileName = "number-5-male.wav", DurationSeconds = 0.497 };
        public static LocalSound Four = new LocalSound() { Name = "Four", FileName = "number-4-male.wav", DurationSeconds = 0.341 };
        public static LocalSound Fourteen = new LocalSound() { Name = "Fourteen", FileName = "number-14-male.wav", DurationSeconds = 0.600 };
        public static LocalSound Foxtrot = new LocalSound() { Name = "Foxtrot", FileName = "alphabet-foxtrot-male.wav", DurationSeconds = 0.660 };
        public static LocalSound Golf = new LocalSound() { Name = "Golf", FileName = "alphabet-golf-male.wav", DurationSeconds = 0.470 };
        public static LocalSound Green = new LocalSound() { Name = "Green", FileName = "color-green-male.wav", DurationSeconds = 0.428 };
        public static LocalSound Grey = new LocalSound() { Name = "Grey", FileName = "color-grey-male.wav", DurationSeconds = 0.455 };
        public static LocalSound Head = new LocalSound() { Name = "Head", FileName = "body-head-male.wav", DurationSeconds = 0.314 };
        public static LocalSound Heart = new LocalSound() { Name = "Heart", FileName = "shape-heart-male.wav", DurationSeconds = 0.390 };
        public static LocalSound Hexagon = new LocalSound() { Name = "Hexagon", FileName = "shape-hexagon-male.wav", DurationSeconds = 0.706 };
        public static LocalSound Hotel = new LocalSound() { Name = "Hotel", FileName = "alphabet-hotel-male.wav", DurationSeconds = 0.591 };
        public static LocalSound India = new LocalSound() { Name = "India", FileName = "alphabet-india-male.wav", DurationSeconds = 0.485 };
        public static LocalSound Indigo = new LocalSound() { Name = "Indigo", FileName = "color-indigo-male.wav", DurationSeconds = 0.544 };
        public static LocalSound Juliet = new LocalSound() { Name = "Juliet", FileName = "alphabet-juliet-male.wav", DurationSeconds = 0.647 };
        public static LocalSound Kilo = new LocalSound() { Name = "Kilo", FileName = "alphabet-kilo-male.wav", DurationSeconds = 0.528 };
        public static LocalSound Left = new LocalSound() { Name = "Left", FileName = "location-left-male.wav", DurationSeconds = 0.520 };
        public static LocalSound Lima = new LocalSound() { Name = "Lima", FileName = "alphabet-lima-male.wav", DurationSeconds = 0.440 };
        public static LocalSound Middle = new LocalSound() { Name = "Middle", FileName = "location-middle-male.wav", DurationSeconds = 0.431 };
        public static LocalSound Mike = new LocalSound() { Name = "Mike", FileName = "alphabet-mike-male.wav", DurationSeconds = 0.492 };
        public static LocalSound Nine = new LocalSound() { Name = "Nine", FileName = "number-9-male.wav", DurationSeconds = 0.506 };
        public static LocalSound Nineteen = new LocalSound() { Name = "Nineteen", FileName = "number-19-male.wav", DurationSeconds = 0.640 };
        public static LocalSound North = new LocalSound() { Name = "North", FileName = "location-north-male.wav", DurationSeconds = 0.566 };
        public static LocalSound November = new LocalSound() { Name = "November", FileName = "alphabet-november-male.wav", DurationSeconds = 0.666 };
        public static LocalSound Octagon = new LocalSound() { Name = "Octagon", FileName = "shape-octagon-male.wav", DurationSeconds = 0.760 };
        public static LocalSound One = new LocalSound() { Name = "One", FileName = "number-1-male.wav", DurationSeconds = 0.395 };
        public static LocalSound Orange = new LocalSound() { Name = "Orange", FileName = "color-orange-male.wav", DurationSeconds = 0.560 };
        public static LocalSound Oscar = new LocalSound() { Name = "Oscar", FileName = "alphabet-oscar-male.wav", DurationSeconds = 0.500 };
        public static LocalSound Papa = new LocalSound() { Name = "Papa", FileName = "alphabet-papa-male.wav", DurationSeconds = 0.410 };
        public static LocalSound Pelvic = new LocalSound() { Name = "Pelvic", FileName = "body-pelvic-male.wav", DurationSeconds = 0.517 };
        public static LocalSound Pentagon = new LocalSound() { Name = "Pentagon", FileName = "shape-pentagon-male.wav", DurationSeconds = 0.729 };
        public static LocalSound Pink = new LocalSound() { Name = "Pink", FileName = "color-pink-male.wav", DurationSeconds = 0.384 };
        /// <summary>
        /// Unlike its neighbours, this file has no category prefix or "-male" suffix.
        /// </summary>
        public static LocalSound Point = new LocalSound() { Name = "Point", FileName = "point.wav", DurationSeconds = 0.485 };
        public static LocalSound Purple = new LocalSound() { Name = "Purple", FileName = "color-purple-male.wav", DurationSeconds = 0.384 };
        public static LocalSound Quebec = new LocalSound() { Name = "Quebec", FileName = "alphabet-quebec-male.wav", DurationSeconds = 0.560 };
        public static LocalSound Rectangle = new LocalSound() { Name = "Rectangle", FileName = "shape-rectangle-male.wav", DurationSeconds = 0.627 };
        public static LocalSound Red = new LocalSound() { Name = "Red", FileName = "color-red-male.wav", DurationSeconds = 0.409 };
        public static LocalSound Right = new LocalSound() { Name = "Right", FileName = "location-right-male.wav", DurationSeconds = 0.500 };
        public static LocalSound Romeo = new LocalSound() { Name = "Romeo", FileName = "alphabet-romeo-male.wav", DurationSeconds = 0.588 };
        public static LocalSound Seven = new LocalSound() { Name = "Seven", FileName = "number-7-male.wav", DurationSeconds = 0.418 };
        public static LocalSound Seventeen = new LocalSound() { Name = "Seventeen", FileName = "number-17-male.wav", DurationSeconds = 0.769 };
        public static LocalSound Sierra = new LocalSound() { Name = "Sierra", FileName = "alphabet-sierra-male.wav", DurationSeconds = 0.611 };
        public static LocalSound Six = new LocalSound() { Name = "Six", FileName = "number-6-male.wav", DurationSeconds = 0.613 };
        public static LocalSound Sixteen = new LocalSound() { Name = "Sixteen", FileName = "number-16-male.wav", DurationSeconds = 0.780 };
        public static LocalSound South = new LocalSound() { Name = "South", FileName = "location-south-male.wav", DurationSeconds = 0.596 };
        public static LocalSound Spade = new LocalSound() { Name = "Spade", FileName = "shape-spade-male.wav", DurationSeconds = 0.679 };
        public static LocalSound Square = new LocalSound() { Name = "Square", FileName = "shape-square-male.wav", DurationSeconds = 0.731 };
        public static LocalSound Star = new LocalSound() { Name = "Star", FileName = "shape-star-male.wav", DurationSeconds = 0.700 };
        public static LocalSound Tan = new LocalSound() { Name = "Tan", FileName = "color-tan-male.wav", DurationSeconds = 0.460 };
        public static LocalSound Tango = new LocalSound() { Name = "Tango", FileName = "alphabet-tango-male.wav", DurationSeconds = 0.507 };
        public static LocalSound Ten = new LocalSound() { Name = "Ten", FileName = "number-10-male.wav", DurationSeconds = 0.454 };
        public static LocalSound Thirteen = new LocalSound() { Name = "Thirteen", FileName = "number-13-male.wav", DurationSeconds = 0.640 };
        public static LocalSound Three = new LocalSound() { Name = "Three", FileName = "number-3-male.wav", DurationSeconds = 0.389 };
        public static LocalSound Top = new LocalSound() { Name = "Top", FileName = "location-top-male.wav", DurationSeconds = 0.428 };
        public static LocalSound Triangle = new LocalSound() { Name = "Triangle", FileName = "shape-triangle-male.wav", DurationSeconds = 0.615 };
        public static LocalSound Twelve = new LocalSound() { Name = "Twelve", FileName = "number-12-male.wav", DurationSeconds = 0.600 };
        public static LocalSound Twenty = new LocalSound() { Name = "Twenty", FileName = "number-20-male.wav", DurationSeconds = 0.445 };
        public static LocalSound Two = new LocalSound() { Name = "Two", FileName = "number-2-male.wav", DurationSeconds = 0.427 };
        public static LocalSound Uniform = new LocalSound() { Name = "Uniform", FileName = "alphabet-uniform-male.wav", DurationSeconds = 0.629 };
        public static LocalSound Victor = new LocalSound() { Name = "Victor", FileName = "alphabet-victor-male.wav", DurationSeconds = 0.440 };
        public static LocalSound Violet = new LocalSound() { Name = "Violet", FileName = "color-violet-male.wav", DurationSeconds = 0.490 };
        public static LocalSound West = new LocalSound() { Name = "West", FileName = "location-west-male.wav", DurationSeconds = 0.480 };
        public static LocalSound Whiskey = new LocalSound() { Name = "Whiskey", FileName = "alphabet-whiskey-male.wav", DurationSeconds = 0.568 };
        /// <summary>
        /// X uses the shape file "shape-ex", while XRay below is the alphabet word.
        /// </summary>
        public static LocalSound X = new LocalSound() { Name = "X", FileName = "shape-ex-male.wav", DurationSeconds = 0.528 };
        public static LocalSound XRay = new LocalSound() { Name = "X-Ray", FileName = "alphabet-xray-male.wav", DurationSeconds = 0.635 };
        public static LocalSound Yankee = new LocalSound() { Name = "Yankee", FileName = "alphabet-yankee-male.wav", DurationSeconds = 0.537 };
        public static LocalSound Yellow = new LocalSound() { Name = "Yellow", FileName = "color-yellow-male.wav", DurationSeconds = 0.499 };
        public static LocalSound Zulu = new LocalSound() { Name = "Zulu", FileName = "alphabet-zulu-male.wav", DurationSeconds = 0.609 };
        /// <summary>
        /// Zero follows Zulu, out of alphabetical order; its file uses the digit 0, as the other
        /// numbers use their digits.
        /// </summary>
        public static LocalSound Zero = new LocalSound() { Name = "Zero", FileName = "number-0-male.wav", DurationSeconds = 0.565 };

    }
}
