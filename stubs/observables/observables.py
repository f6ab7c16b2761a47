#!/usr/bin/env python3
# Stands for JPL's observables service (http://ltd.jpl.nasa.gov/getObservables/), which LightTimeServer polls:
#   GET <base>/<station>/<object>/<station>/<start>/<stop>/<step>?raw=y
# answers one line of comma-separated fields, of which LightTimeServer reads fields 7, 8 and 9 (from 0): the object's
# right ascension and declination (degrees) and range (km) at <start>; an unknown object or a time outside the table
# answers a line starting with "Error".
# The answers come from a table file of lines "object,utc,ra,dec,range", linearly between the object's times.
# usage: python3 stubs/observables/observables.py TABLE [PORT]   (port 0 or none: a free one; the first line printed gives the address)
import datetime, os, sys
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from service import Handler, start

def utc(text):
	return datetime.datetime.fromisoformat(text)

table = {}
for line in open(sys.argv[1]):
	if line.strip():
		name, time, *values = [field.strip() for field in line.split(',')]
		table.setdefault(name, []).append((utc(time), [float(value) for value in values]))

def observe(name, time):
	rows = sorted(table.get(name, []))
	for (t0, v0), (t1, v1) in zip(rows, rows[1:]):
		if t0 <= time <= t1:
			f = (time - t0) / (t1 - t0)
			return [a + (b - a) * f for a, b in zip(v0, v1)]
	return None

class Observables(Handler):
	def do_GET(self):
		station, name, _, start, stop, step = self.path.split('?')[0].strip('/').split('/')[-6:]
		values = observe(name, utc(start))
		if values is None:
			answer = "Error: no observables of %s at %s" % (name, start)
		else:
			answer = ",".join([start, stop, step, station, name, station, "0"] + ["%.10f" % v for v in values])
		self.answer(200, answer + "\n")

start(Observables, 1).serve_forever()
