using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using Stubs.AberrometerServer;
using Stubs.AiServer;
using Xunit;

namespace Trinethra.Tests.Web
{
    /// <summary>
    /// The AI server and the aberrometer service are found through the settings DorvetecSmartURL and AberroURL
    /// (App.config: 127.0.0.1:18482 and :18483); the tests of this class run one after another on those ports.
    /// </summary>
    public class SmartInteractionsTests : IDisposable
    {
        private const int AiPort = 18482;
        private const int AberroPort = 18483;
        private readonly string image = Path.Combine(Path.GetTempPath(), "trinethra-web-" + Guid.NewGuid().ToString("N") + ".jpg");

        public SmartInteractionsTests()
        {
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        }

        public void Dispose()
        {
            File.Delete(image);
        }

        [Fact]
        public void GlaucomaAnalysisSendsTheDeviceAndContoursAndParsesTheAnswer()
        {
            var cup = new List<Point> { new Point(410, 300), new Point(430, 320), new Point(410, 340) };
            var disc = new List<Point> { new Point(380, 280), new Point(460, 320), new Point(380, 360) };
            using (var server = new AiServer(AiPort))
            {
                GatResponse response = DorvetecSmartInteractions.CallGatAnalysis(new GatRequest
                {
                    file = image,
                    laterality = "OS",
                    device = "CLSW",
                    PointsCup = cup,
                    PointsDisc = disc,
                }).Result;

                Assert.Equal("SUCCESS", response.status);
                Assert.Equal(cup, response.PointsCup);
                Assert.Equal(disc, response.PointsDisc);
                string sent = server.Requests.Single();
                Assert.StartsWith("POST /glaucoma/predict ", sent);
                Assert.Contains("\"device\":\"Classic_45\"", sent);
                Assert.Contains("\"cup\":[[410,300],[430,320],[410,340]]", sent);
                Assert.Contains("\"refractive_power\":\"\"", sent);
            }
        }

        [Fact]
        public void MeibomianGlandAnalysisParsesTheContours()
        {
            var eyelid = new List<Point> { new Point(10, 50), new Point(200, 20), new Point(390, 50) };
            var glands = new List<Point> { new Point(60, 40), new Point(70, 90) };
            using (var server = new AiServer(AiPort))
            {
                MgdResponse response = DorvetecSmartInteractions.CallMgdAnalysis(new MgdRequest
                {
                    file = image,
                    PointsEyelid = eyelid,
                    PointsContour = glands,
                }).Result;

                Assert.Equal("SUCCESS", response.status);
                Assert.Equal(eyelid, response.PointsEyelid);
                Assert.Equal(glands, response.PointsContour);
                Assert.Contains("\"eyelid_contour\":[[[10,50],[200,20],[390,50]]]", server.Requests.Single());
            }
        }

        [Fact]
        public void LipidLayerAnalysisParsesGradesAndFrames()
        {
            string extract = Path.Combine(Path.GetTempPath(), "LLI");
            using (new AiServer(AiPort))
            {
                LliResponse response = DorvetecSmartInteractions.CallLliAnalysis(new LliRequset { file = image, extract_path = extract }).Result;

                Assert.Equal("SUCCESS", response.status);
                Assert.Equal(image, response.grades.Single().frame);
                Assert.Equal(extract, response.frames.Single().path);
            }
        }

        [Fact]
        public void TearMeniscusAnalysisSendsBothPoints()
        {
            using (var server = new AiServer(AiPort))
            {
                TmaResponse response = DorvetecSmartInteractions.CallTmaAnalysis(new TmaRequest
                {
                    file = image,
                    PointOne = new Point(120.7, 300),
                    PointTwo = new Point(121, 318.2),
                }).Result;

                Assert.Equal("SUCCESS", response.status);
                Assert.Contains("\"point1\":[120,300],\"point2\":[121,318]", server.Requests.Single());
            }
        }

        [Fact]
        public void ImageQualityAnalysisParsesTheScoresOrTheError()
        {
            using (var server = new AiServer(AiPort))
            {
                IqaResponse response = DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image }).Result;
                Assert.Equal("SUCCESS", response.status);
                Assert.Equal(0d, response.glare);

                IqaResponse missing = DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image + ".none" }).Result;
                Assert.Equal("error", missing.status);
                Assert.StartsWith("File not found", missing.message);
            }
        }

        [Fact]
        public void AberrometerReadingsAreParsed()
        {
            var readings = new Dictionary<string, string> { { "RSPH", "-1.25" }, { "RCYL", "-0.50" }, { "RAX", "90" }, { "LSPH", "-1.00" }, { "LCYL", "0.00" }, { "LAX", "0" }, { "PD", "62" } };
            using (new AberrometerServer(AberroPort, readings))
            {
                AberroResponse response = DorvetecSmartInteractions.CallAberroAnalysis(new AberroRequest()).Result;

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
                DorvetecSmartInteractions.Init();
                for (int i = 0; i < 100 && server.Requests.Count < 3; i++)
                {
                    Thread.Sleep(100);
                }
                string[] routes = server.Requests.Select(r => r.Split(' ')[1]).ToArray();
                Assert.Equal(new[] { "/fundus-quality/predict", "/glaucoma/predict", "/mgd/predict" }, routes);
                Assert.Contains("CHD_Retina.Jpeg", server.Requests[0]);
                Assert.Contains("CHD_MG.jpeg", server.Requests[2]);
            }
        }

        [Fact]
        public void AnalysisWithTheServersDownGivesNoResponse()
        {
            Assert.Null(DorvetecSmartInteractions.CallIqAnalysis(new IqaRequest { file = image }).Result);
            Assert.Null(DorvetecSmartInteractions.CallAberroAnalysis(new AberroRequest()).Result);
        }
    }
}
