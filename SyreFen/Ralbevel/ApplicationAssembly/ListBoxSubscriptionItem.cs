/*
 * Holds the data for one row of a subscription list: display text, a brush for its color, an ID,
 * and four flags for which action buttons show. Each new instance takes a sequential ElementId
 * from a static counter shared by every instance, which starts at 1. All other values are plain
 * get/set properties with no change event, so callers fill them in after construction.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Ralbevel.ApplicationAssembly
{
    public class ListBoxSubscriptionItem
    {
        /// <summary>
        /// Next ElementId to hand out. It is public and writable, so setting it changes the
        /// ElementId the next constructed item receives.
        /// </summary>
        public static int ElementIdCounter;

        /// <summary>
        /// Sequence number set by the constructor, kept apart from id, which callers supply through
        /// ID.
        /// </summary>
        private int elementId;

        private string text;

        /// <summary>
        /// Brush for the row's text; null until a caller assigns one.
        /// </summary>
        private Brush textColor;

        private int id;

        /// <summary>
        /// The four button flags are independent and start false, so no button shows until set and
        /// any combination can be on.
        /// </summary>
        private bool isButtonOpenVisible;

        private bool isButtonCreateVisible;

        private bool isButtonReactivateVisible;

        private bool isButtonCancelVisible;

        public int ElementId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return elementId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                elementId = value;
            }
        }

        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                text = value;
            }
        }

        public Brush TextColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return textColor;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                textColor = value;
            }
        }

        public int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                id = value;
            }
        }

        public bool IsButtonOpenVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isButtonOpenVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isButtonOpenVisible = value;
            }
        }

        public bool IsButtonCreateVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isButtonCreateVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isButtonCreateVisible = value;
            }
        }

        public bool IsButtonReactivateVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isButtonReactivateVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isButtonReactivateVisible = value;
            }
        }

        public bool IsButtonCancelVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isButtonCancelVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isButtonCancelVisible = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ListBoxSubscriptionItem()
        {
            // Starting at 1 gives the first constructed item ElementId 1.
            ElementIdCounter = 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ListBoxSubscriptionItem()
        {
            // Post-increment: with the counter at 3, this item gets 3 and the next gets 4; the
            // public setter can later overwrite it.
            ElementId = ElementIdCounter++;
        }
    }
}
