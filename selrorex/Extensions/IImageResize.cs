/*
 * Declares resizing and rotation of images passed and returned as byte arrays.
 */
namespace selrorex.Extensions
{
    public interface IImageResize
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] Rotate(byte[] imageData, float degrees);
    }
}
