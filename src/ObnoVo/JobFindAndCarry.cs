/*
 * Declares a job type with an empty constructor and no overrides of its own.
 */
namespace ObnoVo
{
    public class JobFindAndCarry : JobBase
    {

        public JobFindAndCarry()
        {
        }
    }
}
