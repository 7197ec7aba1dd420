// Stand-in for the local AI analysis server (glaucoma, meibomian gland, lipid layer, tear meniscus, fundus image
// quality). The real server and its models can't be had here: this one listens on 127.0.0.1, reads the image (or
// the Motion-JPEG AVI video) named in the request with System.Drawing, at most 512 pixels a side, and answers in
// the shape the callers parse with simple measures of that image, no clinical findings:
// - glaucoma: the disc is the region around the brightest pixel brighter than midway between the image's mean and
//   its maximum, the cup the part of the disc brighter than midway between the disc's mean and its maximum (or
//   the disc and cup outlines the request gives); eight outline points each, areas, ratios and rim widths;
// - meibomian glands: the eyelid is what is brighter than midway between the darkest pixel and the mean, the
//   glands the columns of the eyelid brighter than the eyelid's mean (or the eyelid and gland outlines the request
//   gives); atrophy is the eyelid's share outside the glands;
// - lipid layer: each frame's grade (1-5) follows its colourfulness; runs of frames of one grade are written as
//   groups of JPEG frames in numbered folders under the extract path, listed after the whole video's span;
// - tear meniscus: the longest run brighter than midway between the darkest and brightest pixel on the line
//   between the two points;
// - fundus quality: scores 0-1 from brightness, contrast, saturated pixels and the quadrants' mean brightness; the
//   brightness is taken inside the field of view, what is brighter than midway between the darkest pixel and the mean.
// The glaucoma score is the vertical cup-to-disc ratio; the meiboscore is 0 with no atrophy, else 1, 2 or 3 as the
// atrophy is under a third, under two thirds or more.
// Lengths and areas are in millimetres at 0.01 mm a pixel (the devices' calibration is not known here); outline
// points and centres are image pixels. A missing or unreadable file gets the error answer; a route it does not
// serve gets 404.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.AiServer
{
    public sealed class AiServer : IDisposable
    {
        private const int MaxSide = 512;
        private const double MillimetresPerPixel = 0.01;
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> requests = new List<string>();
        private static readonly string[] Routes = { "/glaucoma/predict", "/mgd/predict", "/lli/predict", "/tma/predict", "/fundus-quality/predict" };

        public AiServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>"METHOD path body" of each request received, in order.</summary>
        public IList<string> Requests { get { lock (requests) return requests.ToArray(); } }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                JObject answer = null;
                if (context.Request.HttpMethod == "POST" && Routes.Contains(path))
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    lock (requests) requests.Add(context.Request.HttpMethod + " " + path + " " + body);
                    try
                    {
                        answer = Analyse(path, JObject.Parse(body));
                    }
                    catch (Exception ex)
                    {
                        answer = new JObject { ["status"] = "error", ["message"] = ex.Message };
                    }
                }
                int status = answer == null ? (int)HttpStatusCode.NotFound : (int)HttpStatusCode.OK;
                byte[] bytes = Encoding.UTF8.GetBytes((answer ?? new JObject { ["status"] = "error", ["message"] = "Not found" }).ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Analyse(string path, JObject request)
        {
            string file = (string)request["file"];
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return new JObject { ["status"] = "error", ["message"] = "File not found: " + file };
            }
            var answer = new JObject { ["status"] = "SUCCESS", ["message"] = "" };
            switch (path)
            {
                case "/glaucoma/predict":
                    Glaucoma(answer, Read(File.ReadAllBytes(file), file), request);
                    break;
                case "/mgd/predict":
                    Meibomian(answer, Read(File.ReadAllBytes(file), file), request);
                    break;
                case "/lli/predict":
                    LipidLayer(answer, file, (string)request["extract_path"]);
                    break;
                case "/tma/predict":
                    answer["tmh_mm"] = TearMeniscus(Read(File.ReadAllBytes(file), file), request["point1"], request["point2"]);
                    break;
                case "/fundus-quality/predict":
                    Quality(answer, Read(File.ReadAllBytes(file), file));
                    break;
            }
            return answer;
        }

        /// <summary>An image read at most MaxSide pixels a side: its grey levels and its colourfulness.</summary>
        private sealed class Picture
        {
            public int Width, Height;
            public double Scale;
            public double[] Gray;
            public double Colourfulness;

            public double At(double x, double y)
            {
                int px = Math.Min(Width - 1, Math.Max(0, (int)Math.Round(x)));
                int py = Math.Min(Height - 1, Math.Max(0, (int)Math.Round(y)));
                return Gray[py * Width + px];
            }
        }

        private static Picture Read(byte[] bytes, string file)
        {
            try
            {
                using (var stream = new MemoryStream(bytes))
                using (var image = Image.FromStream(stream))
                {
                    double scale = Math.Max(1.0, Math.Max(image.Width, image.Height) / (double)MaxSide);
                    int width = Math.Max(1, (int)(image.Width / scale)), height = Math.Max(1, (int)(image.Height / scale));
                    var picture = new Picture { Width = width, Height = height, Scale = scale, Gray = new double[width * height] };
                    using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                    {
                        using (var graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.InterpolationMode = scale > 1 ? InterpolationMode.HighQualityBilinear : InterpolationMode.NearestNeighbor;
                            graphics.DrawImage(image, new Rectangle(0, 0, width, height));
                        }
                        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        var row = new byte[width * 3];
                        for (int y = 0; y < height; y++)
                        {
                            Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                            for (int x = 0; x < width; x++)
                            {
                                byte b = row[3 * x], g = row[3 * x + 1], r = row[3 * x + 2];
                                picture.Gray[y * width + x] = 0.299 * r + 0.587 * g + 0.114 * b;
                                picture.Colourfulness += (Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b))) / 255.0 / (width * height);
                            }
                        }
                        bitmap.UnlockBits(data);
                    }
                    return picture;
                }
            }
            catch (Exception)
            {
                throw new InvalidDataException("Unreadable image: " + file);
            }
        }

        private static void Glaucoma(JObject answer, Picture picture, JObject request)
        {
            bool[] disc = Polygon(picture, request["disc"] as JArray) ?? Region(picture, null);
            bool[] cup = Polygon(picture, request["cup"] as JArray) ?? Region(picture, disc);
            double[] discCentre = Centre(picture, disc), cupCentre = Centre(picture, cup);
            // Disc points in the order the callers read them: right, left, down, up, then the diagonals.
            answer["disc"] = Outline(picture, disc, discCentre, 0, 180, 90, 270, 315, 45, 135, 225);
            answer["cup"] = Outline(picture, cup, cupCentre, 0, 45, 90, 135, 180, 225, 270, 315);
            double mm = picture.Scale * MillimetresPerPixel, area = mm * mm;
            double discArea = disc.Count(p => p) * area, cupArea = cup.Count(p => p) * area;
            int[] discBox = Box(picture, disc), cupBox = Box(picture, cup);
            double[] rims = new[] { 0, 45, 90, 135, 180, 225, 270, 315 }.Select(a => (Reach(picture, disc, discCentre, a) - Reach(picture, cup, discCentre, a)) * mm).ToArray();
            bool right = (string)request["laterality"] != "OS";
            answer["discArea"] = discArea;
            answer["cupArea"] = cupArea;
            answer["cdrArea"] = cupArea / discArea;
            answer["Vcdr"] = (double)cupBox[3] / discBox[3];
            answer["Hcdr"] = (double)cupBox[2] / discBox[2];
            answer["score"] = answer["Vcdr"];
            answer["minRimWidth"] = rims.Min();
            answer["maxRimWidth"] = rims.Max();
            answer["nasal"] = right ? rims[0] : rims[4];
            answer["temporal"] = right ? rims[4] : rims[0];
            answer["inferior"] = rims[2];
            answer["superior"] = rims[6];
            answer["odCenterX"] = discCentre[0] * picture.Scale;
            answer["odCenterY"] = discCentre[1] * picture.Scale;
            answer["odMajor"] = Math.Max(discBox[2], discBox[3]) * mm;
            answer["odMinor"] = Math.Min(discBox[2], discBox[3]) * mm;
            answer["cupCenterX"] = cupCentre[0] * picture.Scale;
            answer["cupCenterY"] = cupCentre[1] * picture.Scale;
            answer["cupRadius"] = Math.Sqrt(cupArea / Math.PI);
        }

        /// <summary>The pixels around the brightest one (within the given pixels, if any) that are brighter than
        /// midway between its level and the mean level, four-connected.</summary>
        private static bool[] Region(Picture picture, bool[] within)
        {
            int[] pixels = Enumerable.Range(0, picture.Gray.Length).Where(i => within == null || within[i]).ToArray();
            int start = pixels.OrderByDescending(i => picture.Gray[i]).First();
            double threshold = (picture.Gray[start] + pixels.Average(i => picture.Gray[i])) / 2;
            var region = new bool[picture.Gray.Length];
            var stack = new Stack<int>();
            stack.Push(start);
            region[start] = true;
            while (stack.Count > 0)
            {
                int i = stack.Pop(), x = i % picture.Width, y = i / picture.Width;
                foreach (int n in new[] { x > 0 ? i - 1 : -1, x < picture.Width - 1 ? i + 1 : -1, y > 0 ? i - picture.Width : -1, y < picture.Height - 1 ? i + picture.Width : -1 })
                {
                    if (n >= 0 && !region[n] && (within == null || within[n]) && picture.Gray[n] >= threshold)
                    {
                        region[n] = true;
                        stack.Push(n);
                    }
                }
            }
            return region;
        }

        /// <summary>The pixels inside the outline [[x,y],...] the request gives (image pixels), or null.</summary>
        private static bool[] Polygon(Picture picture, JArray outline)
        {
            if (outline == null || outline.Count < 3)
            {
                return null;
            }
            double[][] points = outline.Select(p => new[] { (double)p[0] / picture.Scale, (double)p[1] / picture.Scale }).ToArray();
            var inside = new bool[picture.Gray.Length];
            for (int i = 0; i < inside.Length; i++)
            {
                int x = i % picture.Width, y = i / picture.Width;
                for (int a = 0, b = points.Length - 1; a < points.Length; b = a++)
                {
                    if ((points[a][1] > y) != (points[b][1] > y)
                        && x < (points[b][0] - points[a][0]) * (y - points[a][1]) / (points[b][1] - points[a][1]) + points[a][0])
                    {
                        inside[i] = !inside[i];
                    }
                }
            }
            return inside;
        }

        private static double[] Centre(Picture picture, bool[] region)
        {
            int[] pixels = Enumerable.Range(0, region.Length).Where(i => region[i]).DefaultIfEmpty(0).ToArray();
            return new[] { pixels.Average(i => i % picture.Width), pixels.Average(i => i / picture.Width) };
        }

        /// <summary>Left, top, width and height of the region.</summary>
        private static int[] Box(Picture picture, bool[] region)
        {
            int[] pixels = Enumerable.Range(0, region.Length).Where(i => region[i]).DefaultIfEmpty(0).ToArray();
            int left = pixels.Min(i => i % picture.Width), top = pixels.Min(i => i / picture.Width);
            return new[] { left, top, pixels.Max(i => i % picture.Width) - left + 1, pixels.Max(i => i / picture.Width) - top + 1 };
        }

        /// <summary>The distance from the centre to the farthest pixel of the region along the direction (degrees,
        /// clockwise from the right, as the image's y goes down).</summary>
        private static double Reach(Picture picture, bool[] region, double[] centre, double degrees)
        {
            double dx = Math.Cos(degrees * Math.PI / 180), dy = Math.Sin(degrees * Math.PI / 180), reach = 0;
            for (double r = 0; ; r += 0.5)
            {
                double x = Math.Round(centre[0] + r * dx), y = Math.Round(centre[1] + r * dy);
                if (x < 0 || y < 0 || x >= picture.Width || y >= picture.Height)
                {
                    return reach;
                }
                if (region[(int)y * picture.Width + (int)x])
                {
                    reach = r;
                }
            }
        }

        private static JArray Outline(Picture picture, bool[] region, double[] centre, params double[] degrees)
        {
            return new JArray(degrees.Select(a =>
            {
                double r = Reach(picture, region, centre, a);
                return new JArray((int)Math.Round((centre[0] + r * Math.Cos(a * Math.PI / 180)) * picture.Scale),
                    (int)Math.Round((centre[1] + r * Math.Sin(a * Math.PI / 180)) * picture.Scale));
            }));
        }

        private static void Meibomian(JObject answer, Picture picture, JObject request)
        {
            double threshold = (picture.Gray.Min() + picture.Gray.Average()) / 2;
            bool[] inLid = Polygon(picture, (request["eyelid_contour"] as JArray)?.FirstOrDefault() as JArray) ?? picture.Gray.Select(v => v >= threshold).ToArray();
            bool[][] marked = ((request["meibomian_contour"] as JArray) ?? new JArray()).Select(c => Polygon(picture, c as JArray)).Where(m => m != null).ToArray();
            var top = new int[picture.Width];
            var bottom = new int[picture.Width];
            var columns = new List<int>();
            for (int x = 0; x < picture.Width; x++)
            {
                int[] rows = Enumerable.Range(0, picture.Height).Where(y => inLid[y * picture.Width + x]).ToArray();
                if (rows.Length > 0)
                {
                    top[x] = rows.First();
                    bottom[x] = rows.Last();
                    columns.Add(x);
                }
            }
            Func<int, IEnumerable<double>> column = x => Enumerable.Range(top[x], bottom[x] - top[x] + 1).Select(y => picture.Gray[y * picture.Width + x]);
            double lidMean = columns.SelectMany(column).Average();
            double lidArea = columns.Sum(x => bottom[x] - top[x] + 1);
            // Each column's glands: with none marked, the whole column where it is brighter than the eyelid's mean; else
            // the part of the column inside the marked glands.
            var glandTop = new int[picture.Width];
            var glandBottom = new int[picture.Width];
            var gland = new bool[picture.Width];
            foreach (int x in columns)
            {
                bool bright = marked.Length == 0 && column(x).Average() > lidMean;
                int[] rows = Enumerable.Range(top[x], bottom[x] - top[x] + 1).Where(y => bright || marked.Any(m => m[y * picture.Width + x])).ToArray();
                if (rows.Length > 0)
                {
                    gland[x] = true;
                    glandTop[x] = rows.First();
                    glandBottom[x] = rows.Last();
                }
            }
            var glands = new List<int[]>();
            var gaps = new List<int>();
            for (int x = columns.First(); x <= columns.Last(); x++)
            {
                int end = x;
                while (end + 1 <= columns.Last() && gland[end + 1] == gland[x]) end++;
                if (gland[x]) glands.Add(new[] { x, end });
                else if (glands.Count > 0 && end < columns.Last()) gaps.Add(end - x + 1);
                x = end;
            }
            // The eyelid along its top edge, then back along its bottom edge.
            int[] samples = Enumerable.Range(0, 16).Select(i => columns[i * (columns.Count - 1) / 15]).Distinct().ToArray();
            var eyelid = samples.Select(x => Point(picture, x, top[x])).Concat(samples.Reverse().Select(x => Point(picture, x, bottom[x])));
            answer["eyelid_contour"] = new JArray { new JArray(eyelid) };
            answer["meibomian_contour"] = glands.Count == 0 ? new JArray { new JArray() } : new JArray(glands.Select(g => new JArray(
                Point(picture, g[0], glandTop[g[0]]), Point(picture, g[1], glandTop[g[1]]), Point(picture, g[1], glandBottom[g[1]]), Point(picture, g[0], glandBottom[g[0]]))));
            double atrophy = 100 * (1 - glands.Sum(g => Enumerable.Range(g[0], g[1] - g[0] + 1).Sum(x => glandBottom[x] - glandTop[x] + 1)) / lidArea);
            double glandWidth = glands.Count == 0 ? 0 : glands.Average(g => g[1] - g[0] + 1) * picture.Scale * MillimetresPerPixel;
            double gapWidth = gaps.Count == 0 ? 0 : gaps.Average() * picture.Scale * MillimetresPerPixel;
            answer["atropy_percentage"] = atrophy;
            answer["meiboscore"] = atrophy <= 0 ? 0 : atrophy < 100 / 3.0 ? 1 : atrophy < 200 / 3.0 ? 2 : 3;
            answer["gland_thickness"] = glandWidth;
            answer["gap_thickness"] = gapWidth;
            answer["ratio"] = gapWidth == 0 ? 0 : glandWidth / gapWidth;
        }

        private static JArray Point(Picture picture, double x, double y)
        {
            return new JArray((int)Math.Round(x * picture.Scale), (int)Math.Round(y * picture.Scale));
        }

        private static void LipidLayer(JObject answer, string file, string extract)
        {
            double msPerFrame = 0, start;
            List<byte[]> frames = IsAvi(file) ? ReadAvi(file, out msPerFrame) : new List<byte[]> { File.ReadAllBytes(file) };
            if (frames.Count == 0)
            {
                throw new InvalidDataException("No frames in " + file);
            }
            // A still sent alone is taken at the time its extracted frame's name gives.
            double.TryParse(Path.GetFileNameWithoutExtension(file), out start);
            int[] grade = frames.Select(f => 1 + (int)Math.Min(4, 5 * Read(f, file).Colourfulness)).ToArray();
            var grades = new JArray();
            var groups = new JArray();
            if (extract != null)
            {
                extract = Path.GetFullPath(extract);
                groups.Add(new JObject { ["path"] = extract, ["start_ms"] = 0, ["end_ms"] = frames.Count * msPerFrame });
            }
            for (int first = 0, last; first < frames.Count; first = last + 1)
            {
                for (last = first; last + 1 < frames.Count && grade[last + 1] == grade[first]; last++) { }
                int chosen = (first + last) / 2;
                string frame = file;
                if (extract != null)
                {
                    string folder = Path.Combine(extract, groups.Count.ToString());
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                    for (int i = first; i <= last; i++)
                    {
                        File.WriteAllBytes(Path.Combine(folder, (i * msPerFrame).ToString("00000000") + ".jpg"), frames[i]);
                    }
                    frame = Path.Combine(folder, (chosen * msPerFrame).ToString("00000000") + ".jpg");
                    groups.Add(new JObject { ["path"] = folder, ["start_ms"] = first * msPerFrame, ["end_ms"] = (last + 1) * msPerFrame });
                }
                grades.Add(new JObject { ["frame"] = frame, ["grade"] = grade[first], ["timestamp"] = start + chosen * msPerFrame });
            }
            answer["grades"] = grades;
            answer["frames"] = groups;
        }

        private static bool IsAvi(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var head = new byte[4];
                return stream.Read(head, 0, 4) == 4 && Encoding.ASCII.GetString(head) == "RIFF";
            }
        }

        /// <summary>The JPEG frames of a Motion-JPEG AVI (the '##dc' chunks) and its time a frame.</summary>
        private static List<byte[]> ReadAvi(string file, out double msPerFrame)
        {
            var frames = new List<byte[]>();
            msPerFrame = 0;
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    uint size = reader.ReadUInt32();
                    if (id == "RIFF" || id == "LIST")
                    {
                        reader.ReadBytes(4);
                        continue;
                    }
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "avih")
                    {
                        msPerFrame = reader.ReadUInt32() / 1000.0;
                    }
                    else if (id.EndsWith("dc") && size > 0)
                    {
                        frames.Add(reader.ReadBytes((int)size));
                    }
                    reader.BaseStream.Position = next;
                }
            }
            return frames;
        }

        private static double TearMeniscus(Picture picture, JToken point1, JToken point2)
        {
            double x1 = (double)point1[0] / picture.Scale, y1 = (double)point1[1] / picture.Scale;
            double x2 = (double)point2[0] / picture.Scale, y2 = (double)point2[1] / picture.Scale;
            double length = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            int steps = Math.Max(1, (int)Math.Ceiling(length));
            double[] line = Enumerable.Range(0, steps + 1).Select(i => picture.At(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps)).ToArray();
            double threshold = (line.Min() + line.Max()) / 2;
            int longest = 0;
            for (int i = 0, run = 0; i < line.Length; i++)
            {
                run = line[i] > threshold ? run + 1 : 0;
                longest = Math.Max(longest, run);
            }
            return longest * length * picture.Scale / steps * MillimetresPerPixel;
        }

        private static void Quality(JObject answer, Picture picture)
        {
            double[] gray = picture.Gray;
            double mean = gray.Average();
            double field = (gray.Min() + mean) / 2, fieldMean = gray.Where(v => v >= field).Average();
            double deviation = Math.Sqrt(gray.Average(v => (v - mean) * (v - mean)));
            double roughness = Enumerable.Range(0, gray.Length).Where(i => i % picture.Width > 0).Select(i => Math.Abs(gray[i] - gray[i - 1])).DefaultIfEmpty(0).Average();
            double[] quadrants = new[] { 0, 1, 2, 3 }.Select(q => Enumerable.Range(0, gray.Length)
                .Where(i => (i % picture.Width < picture.Width / 2.0 ? 0 : 1) + (i / picture.Width < picture.Height / 2.0 ? 0 : 2) == q)
                .Select(i => gray[i]).DefaultIfEmpty(0).Average()).ToArray();
            bool[] disc = Region(picture, null);
            // Darkness from the mean level inside the field of view, glare and a saturated disc from the share of pixels
            // at 250 or more, uneven illumination from the spread of the quadrants' means, artifacts from the neighbouring
            // pixels' differences against the contrast (standard deviation); normal is what the worst of these leaves.
            var scores = new JObject
            {
                ["tooDark"] = 1 - fieldMean / 255,
                ["glare"] = gray.Count(v => v >= 250) / (double)gray.Length,
                ["saturatedDisk"] = Enumerable.Range(0, gray.Length).Count(i => disc[i] && gray[i] >= 250) / (double)disc.Count(p => p),
                ["unevenIllumination"] = quadrants.Max() == 0 ? 0 : (quadrants.Max() - quadrants.Min()) / quadrants.Max(),
                ["artifacts"] = deviation == 0 ? 0 : Math.Min(1, roughness / deviation),
            };
            scores["normal"] = 1 - scores.Properties().Max(p => (double)p.Value);
            answer.Merge(scores);
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18482;
            using (new AiServer(port))
            {
                Console.WriteLine("AI analysis server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C or kill stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
