/*
 * Checks the AI analysis calls and the aberrometer call against stub servers. Each test starts the
 * stub it needs, calls the client, and checks both the parsed response and the raw request text
 * that the stub recorded. The constructor makes a temp folder holding an unreadable image file,
 * and Dispose deletes the folder. Draw makes grey PNGs with shapes at known pixel positions, so
 * the expected points can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Emgu.CV;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using Stubs.AberrometerServer;
using Stubs.AiServer;
using Xunit;
using Point = System.Windows.Point;

namespace Trinethra.Tests.Web
{
    /// <summary>
    /// The AI server and the aberrometer service are found through the settings DorvetecSmartURL and AberroURL
    /// (App.config: 127.0.0.1:18482 and :18483); the tests of this class run one after another on those ports.
    /// </summary>
    public class SmartInteractionsTests : IDisposable
    {
        /// <summary>
        /// These must match the ports in the settings, since the client reads its URLs from there
        /// rather than from the test.
        /// </summary>
        private const int AiPort = 18482;
        private const int AberroPort = 18483;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "trinethra-web-" + Guid.NewGuid().ToString("N"));
        private readonly string image;

        public SmartInteractionsTests()
        {
            Directory.CreateDirectory(folder);
            image = Path.Combine(folder, "broken.jpg");
            // These few bytes don't decode as a picture; the unreadable-file and servers-down
            // tests use this file.
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>A PNG image of the given grey, drawn on.</summary>
        private string Draw(int width, int height, int background, Action<Graphics> draw)
        {
            // A fresh name per call, so several drawings in one test don't overwrite each other.
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.FromArgb(background, background, background));
                    // A null draw leaves a plain grey image.
                    draw?.Invoke(graphics);
                }
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        private static Brush Grey(int level)
        {
            return new SolidBrush(Color.FromArgb(level, level, level));
        }

        [Fact]
        public void GlaucomaRequestsCarryTheDeviceAndOutlinesAndTheDiscPointsFormARing()
        {
            string fundus = Draw(400, 300, 40, g =>
            {
                // Disc of diameter 80 and bright cup of diameter 30, both centred at (300,150):
                // 260+40 = 300, 110+40 = 150, 285+15 = 300, 135+15 = 150.
                g.FillEllipse(Grey(220), 260, 110, 80, 80);
                g.FillEllipse(Grey(255), 285, 135, 30, 30);
            });
            var centre = new Point(300, 150);
            using (var server = new AiServer(AiPort))
            {
                // As the glaucoma analyser's auto-detection calls it: no contours.
                GatResponse response = DorvetecSmartInteractions.CallGatAnalysis(new GatRequest { file = fundus, laterality = "OD", device = "CLSW" }).Result;

                Assert.Equal("SUCCESS", response.status);
                // The device code "CLSW" goes out as "Classic_45", and contours not given go out
                // as empty strings.
                Assert.Contains("\"device\":\"Classic_45\",\"cup\":\"\",\"disc\":\"\"", server.Requests.Single());
                // The analyser reorders the eight disc points into a ring: their angles around the disc go up.
                double[] angles = new[] { 0, 5, 2, 6, 1, 7, 3, 4 }.Select(i => response.PointsDisc[i] - centre)
                    .Select(v => (Math.Atan2(v.Y, v.X) + 2 * Math.PI) % (2 * Math.PI)).ToArray();
                Assert.Equal(angles.OrderBy(a => a), angles);

                // As its compute button calls it: with the outlines drawn by hand (squares of half-width 50 and 20).
                Func<int, List<Point>> square = r => new List<Point> { new Point(300 - r, 150 - r), new Point(300 + r, 150 - r), new Point(300 + r, 150 + r), new Point(300 - r, 150 + r) };
                GatResponse drawn = DorvetecSmartInteractions.CallGatAnalysis(new GatRequest { file = fundus, laterality = "OS", PointsDisc = square(50), PointsCup = square(20) }).Result;

                // Drawn outlines go out as arrays of [x,y] pairs, cup first.
                Assert.Contains("\"cup\":[[280,130],[320,130],[320,170],[280,170]],\"disc\":[[250,100],", server.Requests[1]);
                Assert.Contains("\"refractive_power\":\"\"", server.Requests[1]);
                // Four drawn disc points still give eight disc points back.
                Assert.Equal(8, drawn.PointsDisc.Count);
            }
        }

        [Fact]
        public void MeibomianGlandAnalysisOfTheFileAloneGivesTheEyelidAndFirstGlandPoints()
        {
            // An eyelid (x 40-359, y 60-139) with four glands 20 pixels wide, 20 apart, from x 80.
            string meibography = Draw(400, 200, 20, g =>
            {
                g.FillRectangle(Grey(110), 40, 60, 320, 80);
                // Glands start at x 80, 120, 160 and 200.
                for (int x = 80; x < 240; x += 40) g.FillRectangle(Grey(200), x, 60, 20, 80);
            });
            using (new AiServer(AiPort))
            {
                MgdResponse response = DorvetecSmartInteractions.CallMgdAnalysis(new MgdRequest { file = meibography }).Result;

                Assert.Equal("SUCCESS", response.status);
                // Every eyelid point lies on the top or bottom edge of the eyelid, inside its x
                // range.
                Assert.All(response.PointsEyelid, p => Assert.True(p.X >= 40 && p.X <= 359 && (p.Y == 60 || p.Y == 139), p.ToString()));
                // Inclusive pixel edges of the first gland: 80+20-1 = 99 and 60+80-1 = 139.
                Assert.Equal(new[] { new Point(80, 60), new Point(99, 60), new Point(99, 139), new Point(80, 139) }, response.PointsContour);
            }
        }

        [Util.X64Fact]
        public void LipidLayerAnalysisSendsTheVideoAndItsExtractPath()
        {
            string video = Path.Combine(folder, "lli.avi"), extract = Path.Combine(folder, "LLI");
            // Six 160x120 MJPG frames at 10 fps, three grey then three red; writing them needs the
            // native library, hence X64Fact.
            using (var writer = new Emgu.CV.VideoWriter(video, Emgu.CV.VideoWriter.Fourcc('M', 'J', 'P', 'G'), 10, new System.Drawing.Size(160, 120), true))
            {
                foreach (Color colour in new[] { Color.Gray, Color.Gray, Color.Gray, Color.Red, Color.Red, Color.Red })
                {
                    using (var frame = new Bitmap(160, 120))
                    {
                        using (var graphics = Graphics.FromImage(frame)) graphics.Clear(colour);
                        writer.Write(frame.ToMat());
                    }
                }
            }
            using (var server = new AiServer(AiPort))
            {
                LliResponse response = DorvetecSmartInteractions.CallLliAnalysis(new LliRequset { file = video, extract_path = extract }).Result;

                Assert.Equal("SUCCESS", response.status);
                // The request body is exactly the file path and the extract path, in that order.
                Assert.Contains("{\"file\":\"" + video + "\",\"extract_path\":\"" + extract + "\"}", server.Requests.Single());
            }
        }

        [Fact]
        public void TearMeniscusRequestCarriesTheDrawnLineInWholePixels()
        {
            string eye = Draw(200, 300, 40, null);
            using (var server = new AiServer(AiPort))
            {
                // Fractional coordinates are truncated, not rounded: 50.7 goes out as 50 (rounding
                // would give 51), and 200.2 as 200.
                TmaResponse left = DorvetecSmartInteractions.CallTmaAnalysis(new TmaRequest { file = eye, PointOne = new Point(50.7, 100), PointTwo = new Point(50, 200.2) }).Result;

                Assert.Equal("SUCCESS", left.status);
                Assert.Contains("\"point1\":[50,100],\"point2\":[50,200]", server.Requests[0]);
            }
        }

        [Fact]
        public void ImageQualityAnswersOrGivesTheErrorForAMissingOrUnreadableFile()
        {
            string dark = Draw(200, 200, 40, null);
            using (new AiServer(AiPort))
            {
                // A plain dark image still gets a SUCCESS answer.
                IqaResponse darkScores = DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = dark }).Result;

                Assert.Equal("SUCCESS", darkScores.status);

                IqaResponse missing = DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image + ".none" }).Result;
                // A missing file comes back as an answer with status "error" and a message.
                Assert.Equal("error", missing.status);
                Assert.StartsWith("File not found", missing.message);
                Assert.StartsWith("Unreadable image", DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image }).Result.message);
                // For the same unreadable file the glaucoma call gives null rather than an error
                // answer.
                Assert.Null(DorvetecSmartInteractions.CallGatAnalysis(new GatRequest { file = image }).Result);
            }
        }

        [Fact]
        public void AberrometerReadingsAreParsed()
        {
            // The stub serves these readings as they are.
            var readings = new Dictionary<string, string> { { "RSPH", "-1.25" }, { "RCYL", "-0.50" }, { "RAX", "90" }, { "LSPH", "-1.00" }, { "LCYL", "0.00" }, { "LAX", "0" }, { "PD", "62" } };
            using (new AberrometerServer(AberroPort, readings))
            {
                AberroResponse response = DorvetecSmartInteractions.CallAberroAnalysis(new AberroRequest()).Result;

                // This service answers "success" in lower case, unlike the AI server's "SUCCESS".
                Assert.Equal("success", response.status);
                Assert.Equal("-1.25", response.RefractionInfo.RSPH);
                Assert.Equal("90", response.RefractionInfo.RAX);
                Assert.Equal("62", response.RefractionInfo.PD);
            }
        }

        [Fact]
        public void InitWarmsUpQualityGlaucomaAndMeibomianAnalysis()
        {
            using (var server = new AiServer(AiPort))
            {
                // Init sends its warm-up requests in the background, so the test polls for up to
                // 10 seconds (100 x 100 ms) until three arrive.
                DorvetecSmartInteractions.Init();
                for (int i = 0; i < 100 && server.Requests.Count < 3; i++)
                {
                    Thread.Sleep(100);
                }
                // The second space-separated token of each recorded request line is its route.
                string[] routes = server.Requests.Select(r => r.Split(' ')[1]).ToArray();
                Assert.Equal(new[] { "/fundus-quality/predict", "/glaucoma/predict", "/mgd/predict" }, routes);
                // The quality and meibomian warm-ups send the named sample images.
                Assert.Contains("CHD_Retina.Jpeg", server.Requests[0]);
                Assert.Contains("CHD_MG.jpeg", server.Requests[2]);
            }
        }

        [Fact]
        public void AnalysisWithTheServersDownGivesNoResponse()
        {
            // No stub runs on either port here, so both calls give null instead of throwing.
            Assert.Null(DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image }).Result);
            Assert.Null(DorvetecSmartInteractions.CallAberroAnalysis(new AberroRequest()).Result);
        }
    }
}
