/*
 * Renders charts into new Bitmap images with GDI+. drawCaky and drawCaky1 draw an ellipse split
 * into two slices by the percentage used, with an optional title, a two-entry legend and rows of
 * remark text. Each of them first computes every text position and the canvas height, then creates
 * the bitmap and draws. drawCube sizes the canvas and draws the title, then passes its Graphics to
 * drawBaseCube, which draws an oblique 3D frame with a 0 to 100% scale and one prism per Cube.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace sytemex.ResourceTools
{
    public class Drawing
    {
        /// <summary>
        /// The green slice starts at 180 degrees, the ellipse's left end, and sweeps used * 3.6
        /// degrees, truncated. For used 33 the sweep is 118, and the blue slice takes the other
        /// 242, starting at 298. A null string or a null remack throws at Equals or Length.
        /// </summary>
        public static Image drawCaky(string title, string legendOne, string legendTwo,
            int used, string[] remack)
        {
            // point1 is the ellipse's top-left, point2 the title and point3 the legend row.
            // point3.Y stays 0 when there is no legend, and the remark loop tests for that 0.
            PointF point1 = new PointF(20, 10);
            PointF point2 = new PointF(0, 20);
            PointF point3 = new PointF(10, 0);
            PointF[] remackRLA = new PointF[remack.Length];//右下部位说明的文字坐标
            int width = 250;//整张图片的宽度
            int height = 160;//整张图片的高度（根据起写入信息来变化）
            // A title adds 20 px of height, moves the ellipse down 40 px and is centred at 15 px
            // per character, so 10 characters give X = (250 - 150) / 2 = 50.
            if (!title.Equals(""))
            {
                height += 20;
                point2.X = ((width) - (title.Length * 15)) / 2;
                point1.Y += 40;
            }
            if (!legendOne.Equals("") || !legendTwo.Equals(""))
            {
                height += 20;
                point3.X = 20;
                point3.Y = point1.Y + 120;
            }
            // Remark rows sit at X 30, 20 px apart. The first goes 20 px under the legend or,
            // without one, 120 px under the ellipse top, so with a title and a legend the rows
            // fall at 190, 210 and so on.
            for (int i = 0; i < remack.Length; i++)
            {
                height += 20;
                remackRLA[i] = new PointF(0, 0);
                remackRLA[i].X = 30;
                if (i != 0)
                    remackRLA[i].Y = remackRLA[i - 1].Y + 20;
                else if (point3.Y != 0) remackRLA[i].Y = point3.Y + 20;
                else remackRLA[i].Y = point1.Y + 120;
            }
            // Height is fixed only here: 160 plus 20 for a title, 20 for a legend and 20 per
            // remark, e.g. 240 with a title, a legend and two remarks.
            Bitmap image = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(image);//创建一个绘图层

            g.SmoothingMode = SmoothingMode.HighQuality;//高质量
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;//高质量字体

            g.Clear(Color.FromArgb(236, 235, 231));//用背景颜色填充范围之内的所有点
            //写入标题名称
            if (!title.Equals(""))
            {
                Font TitleFont = new Font("Arial", 9);
                g.DrawString(title, TitleFont, Brushes.Black, point2);
            }
            //两边深蓝色色的扇形
            g.FillPie(new SolidBrush(Color.FromArgb(45, 95, 134)), (point1.X) + 3, point1.Y + 10, 204, 90, 180, 360);
            //左边浅绿色扇形
            g.FillPie(new SolidBrush(Color.FromArgb(131, 202, 60)), (point1.X) + 5, point1.Y, 200, 90, 180, (int)(used * 3.6));
            //右边深蓝色扇形
            g.FillPie(new SolidBrush(Color.FromArgb(0, 149, 191)), (point1.X) + 5, point1.Y, 200, 90, 180 + (int)(used * 3.6), 360 - (int)(used * 3.6));

            //左右两条矩形块
            g.FillRectangle(new SolidBrush(Color.FromArgb(236, 235, 231)), (point1.X) - 5, point1.Y + 20, 10, 130);
            // The darker full ellipse is drawn 10 px lower and 4 px wider than the split pie, so
            // it shows beneath it as a rim. These background-coloured strips paint over the 2 px
            // of that rim that stick out at each end.
            g.FillRectangle(new SolidBrush(Color.FromArgb(236, 235, 231)), (point1.X) + 205, point1.Y + 20, 10, 130);
            //写入说明
            if (!legendOne.Equals("") || !legendTwo.Equals(""))
            {
                // Each legend entry is a 10 px swatch in its slice's colour with its text 20 px to
                // the right. The second entry starts at width / 2 + 5 = 130, and both entries are
                // drawn when either text is non-empty.
                g.FillRectangle(new SolidBrush(Color.FromArgb(131, 202, 60)), point3.X, point3.Y, 10, 10);
                Font legendFont = new Font("Arial", 8);
                point3.X += 20;
                g.DrawString(legendOne, legendFont, Brushes.Black, point3);
                point3.X = (width) / 2 + 5;
                g.FillRectangle(new SolidBrush(Color.FromArgb(0, 149, 191)), point3.X, point3.Y, 10, 10);
                point3.X += 20;
                g.DrawString(legendTwo, legendFont, Brushes.Black, point3);
            }
            //写入余下部分说明文字
            for (int j = 0; j < remack.Length; j++)
            {
                Font rfont = new Font("Arial", 8);
                // Rows come from the layout loop above, indexed in step with remack.
                g.DrawString(remack[j], rfont, Brushes.Black, remackRLA[j]);
            }
            return image;
        }

        /// <summary>
        /// Same steps as drawCaky, on a 300 x 250 base canvas with an 8-point title. The ellipse is
        /// not scaled, so only the title centring and the second legend column, at X 155, use the
        /// extra width.
        /// </summary>
        public static Image drawCaky1(string title, string legendOne, string legendTwo,
            int used, string[] remack)
        {
            PointF point1 = new PointF(20, 10);
            PointF point2 = new PointF(0, 20);
            PointF point3 = new PointF(10, 0);
            PointF[] remackRLA = new PointF[remack.Length];//右下部位说明的文字坐标
            int width = 300;//整张图片的宽度
            int height = 250;//整张图片的高度（根据起写入信息来变化）
            if (!title.Equals(""))
            {
                height += 20;
                // With the wider canvas, a 10-character title lands at (300 - 150) / 2 = 75.
                point2.X = ((width) - (title.Length * 15)) / 2;
                point1.Y += 40;
            }
            if (!legendOne.Equals("") || !legendTwo.Equals(""))
            {
                height += 20;
                point3.X = 20;
                point3.Y = point1.Y + 120;
            }
            for (int i = 0; i < remack.Length; i++)
            {
                // From the 250 base, a title, a legend and two remarks give a height of 330.
                height += 20;
                remackRLA[i] = new PointF(0, 0);
                remackRLA[i].X = 30;
                if (i != 0)
                    remackRLA[i].Y = remackRLA[i - 1].Y + 20;
                else if (point3.Y != 0) remackRLA[i].Y = point3.Y + 20;
                else remackRLA[i].Y = point1.Y + 120;
            }
            Bitmap image = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(image);//创建一个绘图层

            g.SmoothingMode = SmoothingMode.HighQuality;//高质量
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;//高质量字体

            g.Clear(Color.FromArgb(236, 235, 231));//用背景颜色填充范围之内的所有点
            //写入标题名称
            if (!title.Equals(""))
            {
                Font TitleFont = new Font("Arial", 8);
                g.DrawString(title, TitleFont, Brushes.Black, point2);
            }
            //两边深蓝色色的扇形
            g.FillPie(new SolidBrush(Color.FromArgb(45, 95, 134)), (point1.X) + 3, point1.Y + 10, 204, 90, 180, 360);
            //左边浅绿色扇形
            g.FillPie(new SolidBrush(Color.FromArgb(131, 202, 60)), (point1.X) + 5, point1.Y, 200, 90, 180, (int)(used * 3.6));
            //右边深蓝色扇形
            g.FillPie(new SolidBrush(Color.FromArgb(0, 149, 191)), (point1.X) + 5, point1.Y, 200, 90, 180 + (int)(used * 3.6), 360 - (int)(used * 3.6));

            //左右两条矩形块
            g.FillRectangle(new SolidBrush(Color.FromArgb(236, 235, 231)), (point1.X) - 5, point1.Y + 20, 10, 130);
            g.FillRectangle(new SolidBrush(Color.FromArgb(236, 235, 231)), (point1.X) + 205, point1.Y + 20, 10, 130);
            //写入说明
            if (!legendOne.Equals("") || !legendTwo.Equals(""))
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(131, 202, 60)), point3.X, point3.Y, 10, 10);
                Font legendFont = new Font("Arial", 8);
                point3.X += 20;
                g.DrawString(legendOne, legendFont, Brushes.Black, point3);
                point3.X = (width) / 2 + 5;
                g.FillRectangle(new SolidBrush(Color.FromArgb(0, 149, 191)), point3.X, point3.Y, 10, 10);
                point3.X += 20;
                g.DrawString(legendTwo, legendFont, Brushes.Black, point3);
            }
            //写入余下部分说明文字
            for (int j = 0; j < remack.Length; j++)
            {
                Font rfont = new Font("Arial", 8);
                g.DrawString(remack[j], rfont, Brushes.Black, remackRLA[j]);
            }
            return image;
        }

        /// <summary>
        /// The base canvas is 380 x 250. A title adds 50 px, is centred at 15 px per character and
        /// moves bpoint down 20 px, and a y-axis name adds another 20 px. An empty cubes array
        /// draws the frame only.
        /// </summary>
        public static Image drawCube(string title, string yName, Cube[] cubes)
        {
            int width = 380;
            int height = 250;
            PointF fpoint = new PointF(20, 20);
            PointF bpoint = new PointF(40, 30);

            if (!title.Equals(""))
            {
                height += 50;
                fpoint.X = (width - (title.Length * 15)) / 2;
                bpoint.Y += 20;
            }
            if (!yName.Equals(""))
                height += 20;
            Bitmap image = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(image);//创建一个绘图层
            g.SmoothingMode = SmoothingMode.HighQuality;//高质量
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;//高质量字体

            g.Clear(Color.FromArgb(236, 235, 231));//用背景颜色填充范围之内的所有点
            Font f = new Font("Arial", 8);
            if (title != "")
                g.DrawString(title, f, Brushes.Black, fpoint);
            // bpoint is a struct passed by value, so drawBaseCube's 20 px shift for the y-axis
            // name stays local to that call.
            drawBaseCube(bpoint, cubes, g, yName);
            return image;
        }
        /// <summary>
        /// 绘制基本设备台面
        /// </summary>
        /// <param name="basePoint">设备台面起点</param>
        /// <param name="cubes">具体柱体</param>
        private static void drawBaseCube(PointF basePoint, Cube[] cubes, Graphics g, string yName)
        {
            Font f = new Font("Arial", 8);
            //绘制Y轴名称
            if (yName != "")
            {
                // The y-axis name sits 30 px left of the origin and pushes the whole frame down 20
                // px.
                g.DrawString(yName, f, Brushes.Black, new PointF(basePoint.X - 30, basePoint.Y));
                basePoint.Y += 20;
            }

            // width and height size the back wall, and finterval is the oblique depth. The back
            // wall starts finterval to the right of the origin, and the front-left edge starts
            // finterval below it.
            int width = 250;
            int height = 120;
            int finterval = 20;//正方形厚度
            g.DrawRectangle(Pens.Black, new Rectangle(new System.Drawing.Point((int)(basePoint.X) + finterval,
                (int)(basePoint.Y)), new Size(width, height)));

            // rb and rt walk down the back wall's left and right edges and lb down the front-left
            // edge, moving 24 px (height / 5) per step.
            Point rb = new Point((int)(basePoint.X) + finterval,
                (int)(basePoint.Y));
            Point rt = new Point((int)(basePoint.X) + finterval + width,
                (int)(basePoint.Y));
            Point lb = new Point((int)(basePoint.X),
                (int)(basePoint.Y) + finterval);

            //添加文字
            f = new Font("Arial", 8);
            // Four gridlines at 24, 48, 72 and 96 px below the top are labelled 80% down to 20%.
            // Each is a line across the back wall plus a diagonal to the front edge.
            g.DrawString("100%", f, Brushes.Black, new PointF(lb.X - 30, lb.Y - 10));
            for (int i = 0; i < 4; i++)
            {
                rb.Y += height / 5;
                rt.Y += height / 5;
                lb.Y += height / 5;
                g.DrawLine(Pens.Black, rb, rt);
                g.DrawLine(Pens.Black, lb, rb);

                PointF fpoint = new PointF(lb.X - 30, lb.Y - 10);
                g.DrawString((80 - i * 20) + "%", f, Brushes.Black, fpoint);
            }
            // One more 24 px step below the last gridline puts the 0 label at the floor, Y + 140.
            g.DrawString("0", f, Brushes.Black, new PointF(lb.X - 30, lb.Y + height / 5 - 10));

            // The left side wall runs front-top, back-top, back-bottom, front-bottom.
            Point[] points = new Point[4];
            points[0] = new Point((int)(basePoint.X), (int)(basePoint.Y) + finterval);
            points[1] = new Point((int)(basePoint.X) + finterval, (int)(basePoint.Y));
            points[2] = new Point((int)(basePoint.X) + finterval, (int)(basePoint.Y) + height);
            points[3] = new Point((int)(basePoint.X), (int)(basePoint.Y) + height + finterval);
            g.DrawPolygon(Pens.Black, points);

            // The floor is a 250 px front edge plus a diagonal from its right end to the back
            // wall's bottom-right corner.
            Point lb1 = points[3];
            Point rb1 = new Point(lb1.X + width, lb1.Y);
            g.DrawLine(Pens.Black, lb1, rb1);
            lb1 = new Point(points[2].X + width, points[2].Y);
            g.DrawLine(Pens.Black, lb1, rb1);

            for (int i = 0; i < cubes.Length; i++)
            {
                Point[] barPoints = new Point[7];
                // Bars are spaced by width over count plus 2 from X; with 3 cubes and X 40 the spacing is
                // 50, so the bars start at 80, 130 and 180.
                barPoints[0] = new Point((int)basePoint.X + (width / (cubes.Length + 2)) * (i + 1) - 10,
                    (int)(basePoint.Y) + finterval + height);
                // Corners 0 and 1 bound a 20 px wide bar on the floor's front edge, and corner 2
                // is its back-bottom corner, 10 px right and 20 px up.
                barPoints[1] = new Point(barPoints[0].X + 20, barPoints[0].Y);
                barPoints[2] = new Point(barPoints[1].X + finterval / 2, barPoints[1].Y - finterval);
                // Bar height is height * used / 100 in integer arithmetic, so used 33 gives 39 px
                // (3960 / 100). The front top corners 3 and 4 rise a further finterval / 2 = 10
                // px, while the back top corners 5 and 6 do not.
                barPoints[3] = new Point(barPoints[0].X, barPoints[0].Y - height * cubes[i].used / 100 - finterval / 2);
                barPoints[4] = new Point(barPoints[1].X, barPoints[3].Y);
                barPoints[5] = new Point(barPoints[2].X, barPoints[2].Y - height * cubes[i].used / 100);
                barPoints[6] = new Point(barPoints[5].X - 20, barPoints[5].Y);

                // The filled faces are front (0, 1, 4, 3), right side (1, 2, 5, 4) and top (3, 4,
                // 5, 6), all in one colour.
                Point[] p1 = new Point[4];
                p1[0] = barPoints[0];
                p1[1] = barPoints[1];
                p1[2] = barPoints[4];
                p1[3] = barPoints[3];
                g.FillPolygon(new SolidBrush(Color.FromArgb(0, 149, 191)), p1);

                Point[] p2 = new Point[4];
                p2[0] = barPoints[1];
                p2[1] = barPoints[2];
                p2[2] = barPoints[5];
                p2[3] = barPoints[4];
                g.FillPolygon(new SolidBrush(Color.FromArgb(0, 149, 191)), p2);

                Point[] p3 = new Point[4];
                p3[0] = barPoints[3];
                p3[1] = barPoints[4];
                p3[2] = barPoints[5];
                p3[3] = barPoints[6];
                g.FillPolygon(new SolidBrush(Color.FromArgb(0, 149, 191)), p3);

                f = new Font("Arial", 8);
                // The label sits 20 px below the floor, shifted left 13 px per two characters with
                // integer division, so a 4-character name under a bar at X 80 starts at 80 + 10 -
                // 26 = 64.
                PointF fpoint = new PointF(barPoints[0].X + 10 - (cubes[i].signName.Length / 2) * 13,
                        barPoints[0].Y + 20);
                g.DrawString(cubes[i].signName, f, Brushes.Black, fpoint);

            }
        }
    }
}
