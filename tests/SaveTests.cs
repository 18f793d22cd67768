/*
 * Checks that save_all followed by load_all on another Save replaces that Save's list with the
 * saved rectangles, in order and with the same Set_top, Set_left and Hight values.
 */
using System.IO;
using Xunit;

namespace editor
{
    public class SaveTests
    {
        [Fact]
        public void LoadAllReplacesTheListWithTheSavedRectangles()
        {
            string file = Path.GetTempFileName();
            try
            {
                Save saved = new Save();
                saved.List_L_Rectan.Add(new Rectan { Set_top = 10, Set_left = 20, Hight = 30 });
                // Fractional values show that the round trip keeps more than whole numbers.
                saved.List_L_Rectan.Add(new Rectan { Set_top = 1.5, Set_left = 2.5, Hight = 3.5 });
                saved.save_all(file);

                Save loaded = new Save();
                // This extra rectangle makes the count of two fail if load_all appended to the
                // list instead of replacing it.
                loaded.List_L_Rectan.Add(new Rectan { Set_top = 99 });
                loaded.load_all(file);

                Assert.Equal(2, loaded.List_L_Rectan.Count);
                Assert.Equal(10, loaded.List_L_Rectan[0].Set_top);
                Assert.Equal(20, loaded.List_L_Rectan[0].Set_left);
                Assert.Equal(30, loaded.List_L_Rectan[0].Hight);
                Assert.Equal(1.5, loaded.List_L_Rectan[1].Set_top);
                Assert.Equal(2.5, loaded.List_L_Rectan[1].Set_left);
                Assert.Equal(3.5, loaded.List_L_Rectan[1].Hight);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
