using Dorvetec.Trinethra.Base;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Change notification goes through BaseViewModel.OnPropertyChanged. Only GroupName,
    /// SelectedFrame, ImageUsed, Classification and Findings raise it. Index, Duration and Frames
    /// are plain auto-properties, so bindings are not told when they change.
    /// </summary>
    public class Group : BaseViewModel
    {
        private string groupName;
        private LliImages selected;
        private string imageTimestamp;
        private int grade;
        private string findings;

        /// <summary>
        /// Gets or sets the index of the group.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set
            {
                groupName = value;
                // The event name string must match the property name exactly for bindings to
                // update. Every setter raises it even when the value has not changed.
                OnPropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// Gets or sets the duration of the group.
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// Gets or sets the list of frames in the group.
        /// </summary>
        public List<LliImages> Frames { get; set; }

        /// <summary>
        /// Gets or sets the currently selected frame.
        /// </summary>
        public LliImages SelectedFrame
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Nothing checks that the selected frame is one of the entries in Frames.
                OnPropertyChanged("SelectedFrame");
            }
        }

        /// <summary>
        /// Gets or sets the image timestamp.
        /// </summary>
        public string ImageUsed
        {
            get
            {
                return imageTimestamp;
            }
            set
            {
                imageTimestamp = value;
                // This raises "ImageUsed", the property name, not the name of the backing field
                // imageTimestamp.
                OnPropertyChanged("ImageUsed");
            }
        }

        /// <summary>
        /// Gets or sets the classification grade.
        /// </summary>
        public int Classification
        {
            get
            {
                return grade;
            }
            set
            {
                grade = value;
                OnPropertyChanged("Classification");
            }
        }

        /// <summary>
        /// Gets or sets the findings of the group.
        /// </summary>
        public string Findings
        {
            get
            {
                return findings;
            }
            set
            {
                findings = value;
                OnPropertyChanged("Findings");
            }
        }
    }
}
