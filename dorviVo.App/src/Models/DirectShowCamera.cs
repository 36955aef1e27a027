namespace dorviVo.App.Models
{
    /// <summary>
    /// A video input device: its name and its index, which is the index OpenCV opens it by.
    /// </summary>
    public class DirectShowCamera
    {
        public DirectShowCamera(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; }

        public int ID { get; }
    }
}
