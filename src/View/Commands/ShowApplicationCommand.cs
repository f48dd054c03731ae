/*
 * Declares a class in the commands namespace that has no members.
 */
namespace JetDrive.View.Commands
{
    public class ShowApplicationCommand
    {
       
    }
}
