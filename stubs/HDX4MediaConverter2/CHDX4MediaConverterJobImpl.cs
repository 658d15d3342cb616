// Stands in for the HDX4MediaConverter2 COM interop (the licensed HDX4 media converter): one
// conversion job. The job only records what to convert; CHDX4MediaConverterImplClass hands it to
// ffmpeg.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace HDX4MediaConverter2
{
    public interface CHDX4MediaConverterJobImpl
    {
        void SetProfile(string profile);
        void CreateFileJob(string outFile, string inFile, double cutStart, double cutStop);
        void AddVideoStream(int sourceStream, int targetStream);
        void AddAudioStream(int sourceStream, int targetStream);
    }

    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        // The settings screen's quality names as ffmpeg quality options; any other profile keeps
        // ffmpeg's defaults.
        private static readonly Dictionary<string, string> s_Profiles = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "Low", "-crf:v 28 -b:a 96k" },
            { "Medium", "-crf:v 23 -b:a 128k" },
            { "High", "-crf:v 18 -b:a 192k" },
        };

        private string m_Profile;
        private string m_OutFile;
        private string m_InFile;
        private double m_CutStart;
        private double m_CutStop = -1;
        // Source stream per target stream number, for each kind.
        private readonly SortedDictionary<int, int> m_VideoStreams = new SortedDictionary<int, int>();
        private readonly SortedDictionary<int, int> m_AudioStreams = new SortedDictionary<int, int>();

        public void SetProfile(string profile)
        {
            m_Profile = profile;
        }

        /// <summary>cutStop -1 converts to the end.</summary>
        public void CreateFileJob(string outFile, string inFile, double cutStart, double cutStop)
        {
            m_OutFile = outFile;
            m_InFile = inFile;
            m_CutStart = cutStart;
            m_CutStop = cutStop;
        }

        public void AddVideoStream(int sourceStream, int targetStream)
        {
            m_VideoStreams[targetStream] = sourceStream;
        }

        public void AddAudioStream(int sourceStream, int targetStream)
        {
            m_AudioStreams[targetStream] = sourceStream;
        }

        /// <summary>
        /// The ffmpeg command line: only the chosen streams go into the output (a missing source
        /// stream is skipped), so a job with only audio streams gives an audio file.
        /// </summary>
        internal string Arguments()
        {
            StringBuilder args = new StringBuilder("-nostdin -hide_banner -loglevel error -y");
            if (m_CutStart > 0)
                args.Append(" -ss ").Append(m_CutStart.ToString(CultureInfo.InvariantCulture));
            args.Append(" -i \"").Append(m_InFile).Append('"');
            if (m_CutStop >= 0)
                args.Append(" -t ").Append((m_CutStop - m_CutStart).ToString(CultureInfo.InvariantCulture));
            foreach (int stream in m_VideoStreams.Values)
                args.Append(" -map 0:v:").Append(stream).Append('?');
            foreach (int stream in m_AudioStreams.Values)
                args.Append(" -map 0:a:").Append(stream).Append('?');
            string quality;
            if (m_Profile != null && s_Profiles.TryGetValue(m_Profile, out quality))
                args.Append(' ').Append(quality);
            return args.Append(" \"").Append(m_OutFile).Append('"').ToString();
        }
    }
}
