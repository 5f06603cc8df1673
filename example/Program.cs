using System;
using System.IO;
using ClassLibrary1;

// One FCC wall cell and the impactor, run to Const.MaxTime; a snapshot every 250 steps.
WorkingModel model = new Creator().Create();
new Optimization().FindNeighbors(model);
Integrator integrator = new Integrator();
OutputHelp output = new OutputHelp();
int steps = 0;
while (model.Time < Const.MaxTime)
{
    model = integrator.Step(model);
    steps++;
    if (steps % 250 == 0)
        output.SaveCurrentConfiguration(model);
}
Console.WriteLine("Time " + model.Time + ", " + model.size + " particles, snapshots in " + Path.GetFullPath("WriteLine.txt"));
