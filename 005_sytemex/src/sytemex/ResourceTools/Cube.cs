/*
 * Holds one bar for drawCube: used sets its height as a percent, signName its label.
 */
namespace sytemex.ResourceTools
{
    public class Cube
    {
        //实际的值
        public int used;
        //x轴坐标的名称
        public string signName="";
        //构造函数
        public Cube(int used,string signName)
        {
            this.used = used;
            this.signName = signName;
        }
    }
}
