/*
 * Tracks which of nine workflow bins is selected in the UI, with each bin tied to a Button and a
 * Border supplied by the window. The constructor wraps the nine controls into bin objects.
 * changeBin then updates two text blocks, moves a thick border to the chosen bin and raises
 * binChanged with the new id. getBinLabel and getBinID convert between ids and fixed names without
 * reading the button text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace rxassist_wpf
{
    /// <summary>
    /// Carries the id of the bin that changeBin has just selected; it is readonly, so handlers
    /// can't change it.
    /// </summary>
    public class BinChangedEventArgs : EventArgs
    {
        public readonly int binid;
        public BinChangedEventArgs(int _binid) { binid = _binid; }
    }

    public delegate void BinChangedEventHandler(BinChangedEventArgs e);

    public class bins
    {
        // events
        public event BinChangedEventHandler binChanged;

        // publics
        public bin[] index = new bin[9];
        /// <summary>
        /// Each named bin is also stored in index at the slot equal to its id, in order from
        /// pending to notCollected, so index[id] and the named field are the same object.
        /// </summary>
        public bin pending, scheduled, dispatch, delivered, notDelivered, labelled, dispensed, collected, notCollected;

        // privates
        private TextBlock _label;
        /// <summary>
        /// Receives the "Move to ..." prompt on each bin change, while _label receives the bare bin
        /// name.
        /// </summary>
        private TextBlock _labelCurrentAction;
        /// <summary>
        /// Starts at 0 before any changeBin call, so binid reports pending's id until a selection
        /// is made.
        /// </summary>
        private int _binid;

        // constructor
        public bins(Button _pending, System.Windows.Controls.Border _bdrPending, Button _scheduled, System.Windows.Controls.Border _bdrScheduled, Button _dispatch, System.Windows.Controls.Border _bdrDispatch, Button _delivered, System.Windows.Controls.Border _bdrDelivered, Button _notDelivered, System.Windows.Controls.Border _bdrNotDelivered, Button _labelled, System.Windows.Controls.Border _bdrLabelled, Button _dispensed, System.Windows.Controls.Border _bdrDispensed, Button _collected, System.Windows.Controls.Border _bdrCollected, Button _notCollected, System.Windows.Controls.Border _bdrNotCollected, TextBlock tb, TextBlock tbCurrentAction)
        {
            // c is both the id given to each bin and its slot in index, and the post-increment
            // keeps the two equal, giving ids 0 to 8. Each button's Background must be a
            // SolidColorBrush or the cast throws, and its Content text becomes the bin name.
            int c = 0;
            pending = new bin(_pending.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_pending.Background).Color, c, _bdrPending, _pending); index[c++] = pending;
            scheduled = new bin(_scheduled.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_scheduled.Background).Color, c, _bdrScheduled, _scheduled); index[c++] = scheduled;
            dispatch = new bin(_dispatch.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_dispatch.Background).Color, c, _bdrDispatch, _dispatch); index[c++] = dispatch;
            delivered = new bin(_delivered.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_delivered.Background).Color, c, _bdrDelivered, _delivered); index[c++] = delivered;
            notDelivered = new bin(_notDelivered.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_notDelivered.Background).Color, c, _bdrNotDelivered, _notDelivered); index[c++] = notDelivered;
            labelled = new bin(_labelled.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_labelled.Background).Color, c, _bdrLabelled, _labelled); index[c++] = labelled;
            dispensed = new bin(_dispensed.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_dispensed.Background).Color, c, _bdrDispensed, _dispensed); index[c++] = dispensed;
            collected = new bin(_collected.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_collected.Background).Color, c, _bdrCollected, _collected); index[c++] = collected;
            notCollected = new bin(_notCollected.Content.ToString(), ((System.Windows.Media.SolidColorBrush)_notCollected.Background).Color, c, _bdrNotCollected, _notCollected); index[c++] = notCollected;

            _label = tb;
            _labelCurrentAction = tbCurrentAction;
        }

        // get
        public int binid
        {
            get { return _binid; }
        }

        // procedures
        private void clearBorders()
        {
            // Resets every bin's border to zero thickness, so only the bin that changeBin
            // highlights afterwards is outlined.
            pending.border.BorderThickness = scheduled.border.BorderThickness = dispatch.border.BorderThickness = delivered.border.BorderThickness = notDelivered.border.BorderThickness = labelled.border.BorderThickness = dispensed.border.BorderThickness = collected.border.BorderThickness = notCollected.border.BorderThickness = new Thickness(0);
        }
        /// <summary>
        /// id must be 0 to 8; an id such as -1 from getBinID throws IndexOutOfRangeException after
        /// the borders are already cleared. Example: changeBin(3) sets the label to the delivered
        /// button's text and the action to "Move to" plus that text, gives that border thickness 4,
        /// and raises binChanged with 3.
        /// </summary>
        public void changeBin(int id)
        {
            clearBorders();
            _label.Text = index[id].name;
            _labelCurrentAction.Text = string.Format("Move to {0}", index[id].name);
            index[id].border.BorderThickness = new Thickness(4);
            _binid = id;

            // Handlers run synchronously after the UI and _binid are updated, so binid already
            // reports the new value; with no subscribers nothing is raised.
            if (binChanged != null) binChanged(new BinChangedEventArgs(_binid));
        }
        /// <summary>
        /// These names are fixed here and can differ from the button text; ids outside 0 to 8 give
        /// an empty string.
        /// </summary>
        public string getBinLabel(int _id)
        {
            // returns the bin name of the given id
            switch (_id)
            {
                case 0: return "Pending";
                case 1: return "Scheduled";
                case 2: return "Dispatch";
                case 3: return "Delivered";
                case 4: return "Not Delivered";
                case 5: return "Labelled";
                case 6: return "Dispensed";
                case 7: return "Collected";
                case 8: return "Not Collected";
                default: return "";
            }
        }
        /// <summary>
        /// Inverse of getBinLabel on lower-cased input, so "Not Delivered" and "NOT DELIVERED" both
        /// give 4. Unknown text gives -1, and null throws at ToLower.
        /// </summary>
        public int getBinID(string _label)
        {
            // returns the bin id of the given label (case insensitive)
            switch (_label.ToLower())
            {
                case "pending": return 0;
                case "scheduled": return 1;
                case "dispatch": return 2;
                case "delivered": return 3;
                case "not delivered": return 4;
                case "labelled": return 5;
                case "dispensed": return 6;
                case "collected": return 7;
                case "not collected": return 8;
                default: return -1;
            }
        }
    }

    /// <summary>
    /// Plain holder for one bin's name, colour, id, Button and Border; bins uses the Border to
    /// outline the selected bin.
    /// </summary>
    public class bin
    {
        // privates
        private string _name;
        private Color _color;
        private int _id;
        private System.Windows.Controls.Border _border;
        private Button _button;

        // constructor
        public bin(string _n, Color _c, int _i, System.Windows.Controls.Border _bdr, Button _btn)
        {
            name = _n;
            color = _c;
            id = _i;
            border = _bdr;
            button = _btn;
        }

        // publics
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        public System.Windows.Controls.Border border
        {
            get { return _border; }
            set { _border = value; }
        }
        public Button button
        {
            get { return _button; }
            set { _button = value; }
        }
    }
}
