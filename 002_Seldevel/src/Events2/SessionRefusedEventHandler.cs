/*
 * Void callback that receives the refused-session arguments as its one parameter.
 */
namespace Events2;

public delegate void SessionRefusedEventHandler(Seldevel.Controller.ISessionRefusedArgs args);
