/*
 * Void callback that receives the completed sidekick command arguments as its one parameter.
 */
namespace Events2;

public delegate void SidekickCommandCompletedEventHandler(Seldevel.Controller.ISidekickCommandCompletedArgs e);
