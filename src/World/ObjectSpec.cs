/*
 * Pairs an object's name with its id as a plain data holder.
 */
namespace Obbenor.Game.World
{
    public class ObjectSpec
    {
        public string Name;
        public string Id;

        public ObjectSpec(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
